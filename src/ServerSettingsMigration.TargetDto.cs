using System;
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;

internal static partial class ServerSettingsMigration
{
	/// <summary>
	/// The server under a new id, with its secret protected for the user running the migration.
	/// Sync interval and pause, and request headers, have no source value.
	/// </summary>
	private static SettingsServerDto ToTargetDto(SourceServer server, SourceServerDocument document, SourceTimeline[] timelines, bool isMain, IMigratorService migratorService)
	{
		return new SettingsServerDto
		{
			Id = Guid.NewGuid().ToString(),
			Url = server.Address,
			Username = server.ClientName,
			Password = server.ClientSecret == null ? null : migratorService.Protect(server.ClientSecret),
			AccessToken = document?.AuthCookie,
			ApproveTagsType = SettingsServerDto.ApproveServerTagsTypeMap.GetBySecond(server.ApprovingType),
			Timelines = timelines.Select(x => new SettingsServerTimelineDto { SchemaName = x.GetSchemaName(), Home = x.Key }).ToArray(),
			IsComputerServer = isMain,
		};
	}
}
