/*
 * Describes one server in the migrated settings: its connection details, credentials, sync
 * options, extra request headers and the timelines it shares. ApproveTagsType is kept as text, and
 * the static map translates between that text and ApproveServerTagsType values in both directions.
 */
using System.Collections.Generic;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server
{
	public class SettingsServerDto
	{
		static SettingsServerDto()
		{
			// Built once, before the type is first used; for example, the text ServerSetsValue
			// maps to Global and back.
			var approveTagsTypeMap = new BiDictionary<string, ApproveServerTagsType>();
			approveTagsTypeMap.Add("None", ApproveServerTagsType.None);
			approveTagsTypeMap.Add("ServerSetsValue", ApproveServerTagsType.Global);
			approveTagsTypeMap.Add("ServerSetsValueAndClientCanOverrideIt", ApproveServerTagsType.GlobalAndLocal);
			ApproveServerTagsTypeMap = approveTagsTypeMap;
		}

		public static readonly BiDictionary<string, ApproveServerTagsType> ApproveServerTagsTypeMap;

		public string Id { get; set; }
		public string Url { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string AccessToken { get; set; }
		public int? SyncInterval { get; set; }
		public bool IsSyncPaused { get; set; }
		/// <summary>
		/// Text form of ApproveServerTagsType; the map's keys are None, ServerSetsValue and
		/// ServerSetsValueAndClientCanOverrideIt.
		/// </summary>
		public string ApproveTagsType { get; set; }
		public KeyValuePair<string, string>[] DefaultRequestHeaders { get; set; }
		public SettingsServerTimelineDto[] Timelines { get; set; }
		/// <summary>
		/// Whether this is the server of this computer; the others are additional servers.
		/// </summary>
		public bool IsComputerServer { get; set; }
	}

	public class SettingsServerTimelineDto
	{
		public string SchemaName { get; set; }
		public string Home { get; set; }
	}
}
