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
    private void ApplyVersionSetting(ref DynamicSettings settings, CancellationToken cancellationToken)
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

            // Timelines are restored only when at least one server exists, because the empty case
            // returns before this point.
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
        string timelineOrigin,
        ChangeLogSchema databaseStructure,
        Dictionary<int, int> documentTimelineHashMap,
        Dictionary<int, int> timelineDocumentsCountMap,
        Dictionary<int, string> activeAndAwayLastChangeMap,
        Dictionary<string, int> existingSuggestedHashes,
        CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("Reading change logs", null))
        {
            // The comparison is ordinal and case-sensitive against the schema name. Origins
            // matching neither schema fall through to an empty result.
            if (timelineOrigin.Equals(ChangeLogSchemas.Document.Name.ToString()))
            {
                var keys = new[]
                {
                    DocumentFolderKeys.WebSites,
                    DocumentFolderKeys.Files,
                };

                // ToDictionary throws if two folders share an Id.
                var countedFolders = sourceDatabaseReader.GetFolders(keys, cancellationToken).ToDictionary(f => f.Id);
                // These are the keys with no matching folder. The check must come before the loop
                // below, whose First call would otherwise throw on a missing key.
                var displayKeys = keys
                    .Where(key => countedFolders.Values.All(f => f.Key != key))
                    .Select(key => DocumentFolderKeys.GetDisplayKeyFromKeyHash(DocumentFolderKeys.GetKeyHashFromKey(key)))
                    .ToArray();

                if (displayKeys.Any())
                    throw new MigratorException($"No valid critical timeline keys found by following keys '{string.Join(", ", displayKeys)}', but should've. Please contact Finkit support for further development.");

                var cachedTimelines = new List<Change>();
                var documentTimelineHash = default(RandomSequence);
                var documentIdentity = 0;

                // Folders are visited in key order, WebSites then Files. The hash and identity are
                // passed by ref, so each call continues from the state the previous call left.
                foreach (var folder in keys.Select(key => countedFolders.Values.First(f => f.Key == key)))
                    TryAddFolderChange(timelineOrigin, folder.Id, documentTimelineHashMap, countedFolders, cachedTimelines, ref documentTimelineHash, ref documentIdentity);

                return cachedTimelines.ToArray();
            }

            if (timelineOrigin.Equals(ChangeLogSchemas.ComputerUsage.Name.ToString()))
            {
                var keys = new[]
                {
                    ComputerUsageKeys.Active,
                    ComputerUsageKeys.Away,
                    ComputerUsageKeys.SessionLocked,
                    ComputerUsageKeys.PowerOff,
                };

                var countedGroupIds = sourceDatabaseReader.GetGroups(keys, cancellationToken).ToDictionary(g => g.Id);
                var displayKeys = keys
                    .Where(key => countedGroupIds.Values.All(g => g.Key != key))
                    .Select(key => ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.GetKeyHashFromKey(key)))
                    .ToArray();

                if (displayKeys.Any())
                    throw new MigratorException($"No valid critical timeline keys found by following keys '{string.Join(", ", displayKeys)}', but should've. Please contact Finkit support for further development.");

                var cachedTimelines = new List<Change>();
                var documentTimelineHash = default(RandomSequence);
                var documentIdentity = 0;

                // Only folders not yet in the hash map are read, and Distinct means a folder
                // shared by several groups is read once.
                var folderIds = countedGroupIds.Values
                    .Where(g => g.FolderId.HasValue)
                    .Select(g => g.FolderId.Value)
                    .Distinct()
                    .Where(id => !documentTimelineHashMap.ContainsKey(id))
                    .ToArray();

                var folderMap = new Dictionary<int, SourceFolder>();

                // When no group has a mapped folder, the read is skipped and folderMap stays
                // empty.
                if (folderIds.Any())
                {
                    // Add the computer usage folders required for reading these folders.
                    folderMap.AddRange(sourceDatabaseReader.GetFolders(folderIds, cancellationToken).ToDictionary(f => f.Id));
                }

                foreach (var group in keys.Select(key => countedGroupIds.Values.First(g => g.Key == key)))
                    TryAddGroupChange(
                        timelineOrigin,
                        databaseStructure,
                        group.Id,
                        documentTimelineHashMap,
                        timelineDocumentsCountMap,
                        activeAndAwayLastChangeMap,
                        countedGroupIds,
                        folderMap,
                        cachedTimelines,
                        existingSuggestedHashes,
                        ref documentTimelineHash,
                        ref documentIdentity);

                return cachedTimelines.ToArray();
            }

            return Array.Empty<Change>();
        }
    }

    /// <summary>
    /// The hash and identity are value parameters, so any reassignment made by the calls below does
    /// not reach the caller.
    /// </summary>
    private Change[] BuildFolderChanges(string origin, int migratorHash, Dictionary<int, int> documentTimelineHashMap, RandomSequence documentTimelineHash, int documentIdentity, CancellationToken cancellationToken)
    {
        using (OperationScope.Begin("Reading folders", null))
        {
            var folders = sourceDatabaseReader.GetFolders(migratorHash, cancellationToken).ToArray();
            var folderIds = folders
                .Select(f => f.Id)
                .Distinct()
                .Where(id => !documentTimelineHashMap.ContainsKey(id))
                .ToArray();

            // If every folder read has an entry in the hash map already, no changes are produced.
            if (!folderIds.Any())
                return Array.Empty<Change>();

            var cachedTimelines = new List<Change>();

            // Every folder Id is passed, but the dictionary holds only folders not yet in the hash
            // map.
            foreach (var folder in folders)
                TryAddFolderChange(
                    origin,
                    folder.Id,
                    documentTimelineHashMap,
                    folders.Where(f => folderIds.Contains(f.Id)).ToDictionary(f => f.Id),
                    cachedTimelines,
                    ref documentTimelineHash,
                    ref documentIdentity);

            return cachedTimelines.ToArray();
        }
    }
}
