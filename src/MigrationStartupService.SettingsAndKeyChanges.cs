using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    private void ApplyUsersCountSetting(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("Adding user settings", null))
        {
            var usersCount = sourceDatabaseReader.GetSequenceValue("Restoring users", cancellationToken);

            // A null or zero count leaves the settings unchanged, so no "UsersCount" entry is
            // written for an empty source.
            if (usersCount.HasValue && usersCount.Value != 0)
                settings = settings.Set("UsersCount", usersCount.Value);
        }
    }

    private void MigrateServerSettings(MigrationInfo info, ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        SettingsServerDto[] sourceServers;

        using (OperationScope.Begin("Restore additional data", null))
        {
            var serverSettings = ServerSettingsMigration.MigrateServers(sourceDatabaseReader, auxiliaryService, info, cancellationToken);

            sourceServers = serverSettings.Item2;

            // Return if no server is present.
            if (!sourceServers.Any())
                return;

            // The primary server is set only when at least one server exists, because the empty
            // case returns before this point.
            info.SetPrimaryServer(serverSettings.Item1);

            // This requires a server flagged as the computer server; First throws if there is
            // none. If several are flagged, only the first goes to "UsedServerNames" and the rest
            // become additional servers.
            var computerServer = sourceServers.First(s => s.IsComputerServer);

            // Set it for settings.
            settings = settings.Set("UsedServerNames", computerServer);

            // Remaining are additional servers.
            var additionalServer = sourceServers
                .Except(new[] { computerServer })
                .ToArray();

            settings = settings.Set("AdditionalServerNames", additionalServer);
        }
    }

    private Change[] BuildChanges(
        string timelineKey,
        ChangeLogSchema changeLogSchema,
        Dictionary<int, int> folderChangeIds,
        Dictionary<int, int> groupChangeIds,
        Dictionary<int, string> names,
        Dictionary<string, int> groupKeyChangeIds,
        CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("Reading change logs", null))
        {
            // The comparison is ordinal and case-sensitive against the schema name. Origins
            // matching neither schema fall through to an empty result.
            if (timelineKey.Equals(ChangeLogSchemas.Document.Name.ToString()))
            {
                var keys = new[]
                {
                    DocumentFolderKeys.WebSites,
                    DocumentFolderKeys.Files,
                };

                // ToDictionary throws if two folders share an Id.
                var folders = sourceDatabaseReader.GetFolders(keys, cancellationToken).ToDictionary(f => f.Id);
                // These are the keys with no matching folder. The check must come before the loop
                // below, whose First call would otherwise throw on a missing key.
                var displayKeys = keys
                    .Where(key => folders.Values.All(f => f.Key != key))
                    .Select(key => DocumentFolderKeys.GetDisplayKeyFromKeyHash(DocumentFolderKeys.GetKeyHashFromKey(key)))
                    .ToArray();

                if (displayKeys.Any())
                    throw new MigratorException($"No valid critical timeline keys found by following keys '{string.Join(", ", displayKeys)}', but should've. Please contact Finkit support for further development.");

                var changes = new List<Change>();
                var random = default(RandomSequence);
                var changeId = 0;

                // Folders are visited in key order, WebSites then Files. The sequence and change id
                // are passed by ref, so each call continues from the state the previous call left.
                foreach (var folder in keys.Select(key => folders.Values.First(f => f.Key == key)))
                    TryAddFolderChange(timelineKey, folder.Id, folderChangeIds, folders, changes, ref random, ref changeId);

                return changes.ToArray();
            }

            if (timelineKey.Equals(ChangeLogSchemas.ComputerUsage.Name.ToString()))
            {
                var keys = new[]
                {
                    ComputerUsageKeys.Active,
                    ComputerUsageKeys.Away,
                    ComputerUsageKeys.SessionLocked,
                    ComputerUsageKeys.PowerOff,
                };

                var groups = sourceDatabaseReader.GetGroups(keys, cancellationToken).ToDictionary(g => g.Id);
                var displayKeys = keys
                    .Where(key => groups.Values.All(g => g.Key != key))
                    .Select(key => ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.GetKeyHashFromKey(key)))
                    .ToArray();

                if (displayKeys.Any())
                    throw new MigratorException($"No valid critical timeline keys found by following keys '{string.Join(", ", displayKeys)}', but should've. Please contact Finkit support for further development.");

                var changes = new List<Change>();
                var random = default(RandomSequence);
                var changeId = 0;

                // Only folders not yet in the id map are read, and Distinct means a folder
                // shared by several groups is read once.
                var folderIds = groups.Values
                    .Where(g => g.FolderId.HasValue)
                    .Select(g => g.FolderId.Value)
                    .Distinct()
                    .Where(id => !folderChangeIds.ContainsKey(id))
                    .ToArray();

                var folders = new Dictionary<int, SourceFolder>();

                // When no group has a mapped folder, the read is skipped and folders stays
                // empty.
                if (folderIds.Any())
                {
                    // Add the computer usage folders required for reading these folders.
                    folders.AddRange(sourceDatabaseReader.GetFolders(folderIds, cancellationToken).ToDictionary(f => f.Id));
                }

                foreach (var group in keys.Select(key => groups.Values.First(g => g.Key == key)))
                    TryAddGroupChange(
                        timelineKey,
                        changeLogSchema,
                        group.Id,
                        folderChangeIds,
                        groupChangeIds,
                        names,
                        groups,
                        folders,
                        changes,
                        groupKeyChangeIds,
                        ref random,
                        ref changeId);

                return changes.ToArray();
            }

            return Array.Empty<Change>();
        }
    }

    /// <summary>
    /// The sequence and change id are value parameters, so any reassignment made by the calls below
    /// does not reach the caller.
    /// </summary>
    private Change[] BuildFolderChanges(string timelineKey, int timelineId, Dictionary<int, int> folderChangeIds, RandomSequence random, int changeId, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("Reading folders", null))
        {
            var folders = sourceDatabaseReader.GetFolders(timelineId, cancellationToken).ToArray();
            var folderIds = folders
                .Select(f => f.Id)
                .Distinct()
                .Where(id => !folderChangeIds.ContainsKey(id))
                .ToArray();

            // If every folder read has an entry in the id map already, no changes are produced.
            if (!folderIds.Any())
                return Array.Empty<Change>();

            var changes = new List<Change>();

            // Every folder Id is passed, but the dictionary holds only folders not yet in the id
            // map.
            foreach (var folder in folders)
                TryAddFolderChange(
                    timelineKey,
                    folder.Id,
                    folderChangeIds,
                    folders.Where(f => folderIds.Contains(f.Id)).ToDictionary(f => f.Id),
                    changes,
                    ref random,
                    ref changeId);

            return changes.ToArray();
        }
    }
}
