/*
 * Turns a batch of source activities into change-log entries, adding folder, group and group-list
 * changes before the activity changes that refer to them. BuildChanges first gathers the
 * group-list, group and folder ids not yet mapped to change ids, loads each kind with one reader
 * call and reports any id the reader did not return. It then walks the activities, resolving each
 * one's group and group list before building the activity's own change. The id dictionaries
 * persist across calls so repeated entities are reused, and random and changeId pass by ref so
 * every created change advances both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

partial class MigrationStartupService : IStartupService
{
  private Change[] BuildChanges(
    string timelineKey,
    ChangeLogSchema changeLogSchema,
    SourceActivity[] activities,
    Dictionary<Int32, Int32> folderChangeIds,
    Dictionary<Int32, Int32> groupChangeIds,
    Dictionary<Int32, Int32> groupListChangeIds,
    Dictionary<Int32, string> names,
    Dictionary<string, Int32> groupKeyChangeIds,
    Dictionary<string, Int32> groupListKeyChangeIds,
    Dictionary<Int32, Int32> activityChangeIds,
    RandomSequence random,
    Int32 changeId,
    CancellationToken cancellationToken
    )
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Group lists already mapped in groupListChangeIds are left out, so only new lists are read
    // from the source.
    var groupListIds = activities
      .Where(x => x.GroupListId.HasValue)
      .Select(x => x.GroupListId.Value)
      .Distinct()
      .Where(x => !groupListChangeIds.ContainsKey(x))
      .ToArray();

    var groupLists = new Dictionary<Int32, SourceGroupList>();

    if (groupListIds.Any())
    {
      sourceDatabaseReader.GetGroupLists(groupListIds, cancellationToken).Each(x => groupLists[x.Id] = x);

      // Ids that were requested but not returned are only reported, not thrown. Activities that
      // use them are skipped later, because the resolving helpers fail when an id is neither
      // loaded nor mapped.
      var missingGroupListIds = groupListIds.Where(x => !groupLists.ContainsKey(x)).ToArray();

      if (missingGroupListIds.Any())
      {
        ErrorReporter.Report(new Exception(StringTable.Get(21446) + String.Join(StringTable.Get(21001), missingGroupListIds) + StringTable.Get(21002)));
      }
    }

    cancellationToken.ThrowIfCancellationRequested();

    // Member groups of the newly loaded group lists are joined with the activities' own groups, so
    // one read loads every group the lists need.
    var groupIds = activities
      .Where(x => x.GroupId.HasValue)
      .Select(x => x.GroupId.Value)
      .Concat(groupLists.Values.SelectMany(x => x.GroupIds))
      .Distinct()
      .Where(x => !groupChangeIds.ContainsKey(x))
      .ToArray();

    var groups = new Dictionary<Int32, SourceGroup>();

    if (groupIds.Any())
    {
      sourceDatabaseReader.GetGroups(groupIds, cancellationToken).Each(x => groups[x.Id] = x);

      var missingGroupIds = groupIds.Where(x => !groups.ContainsKey(x)).ToArray();

      if (missingGroupIds.Any())
      {
        ErrorReporter.Report(new Exception(StringTable.Get(21054) + String.Join(StringTable.Get(21001), missingGroupIds) + StringTable.Get(21002)));
      }
    }

    cancellationToken.ThrowIfCancellationRequested();

    // Folder ids come only from the groups loaded above, so folders of groups mapped in an earlier
    // batch are never re-read.
    var folderIds = groups.Values
      .Where(x => x.FolderId.HasValue)
      .Select(x => x.FolderId.Value)
      .Distinct()
      .Where(x => !folderChangeIds.ContainsKey(x))
      .ToArray();

    var folders = new Dictionary<Int32, SourceFolder>();

    if (folderIds.Any())
    {
      sourceDatabaseReader.GetFolders(folderIds, cancellationToken).Each(x => folders[x.Id] = x);

      var missingFolderIds = folderIds.Where(x => !folders.ContainsKey(x)).ToArray();

      if (missingFolderIds.Any())
      {
        ErrorReporter.Report(new Exception(StringTable.Get(20998) + String.Join(StringTable.Get(21001), missingFolderIds) + StringTable.Get(21002)));
      }
    }

    var changes = new List<Change>();

    foreach (var activity in activities)
    {
      if (activity.GroupId.HasValue)
      {
        // An activity whose group cannot be resolved gets no change of its own.
        if (!TryAddGroupChange(timelineKey, changeLogSchema, activity.GroupId.Value, folderChangeIds, groupChangeIds,
          names, groups, folders, changes, groupKeyChangeIds, ref random, ref changeId))
        {
          continue;
        }
      }

      if (activity.GroupListId.HasValue)
      {
        if (!TryAddChanges(timelineKey, changeLogSchema, activity.GroupListId.Value, folderChangeIds, groupChangeIds,
          groupListChangeIds,
          names,
          groupLists,
          groups,
          folders,
          changes,
          groupKeyChangeIds,
          groupListKeyChangeIds,
          ref random, ref changeId))
        {
          continue;
        }
      }

      // A null result skips the activity before random or changeId move, so skipped activities
      // consume no change id.
      var values = activity.CreateValues(timelineKey, names, groupChangeIds, groupListChangeIds, activityChangeIds);

      if (values == null)
      {
        continue;
      }

      random = random.Next();
      // changeId is pre-incremented. If it is 10 on entry, the first change gets id 11 and the
      // caller's counter ends at the last id used.
      var change = ChangeLogCreator.CreateChange(random, EntityTypes.Activity, ++changeId, values);

      changes.Add(change);

      // Activity ids are recorded only for the application schema, so other schemas never fill
      // activityChangeIds.
      if (changeLogSchema.Name == ChangeLogSchemas.Application.Name)
      {
        activityChangeIds[activity.Id] = change.Id;
      }
    }

    return changes.ToArray();
  }

  /// <summary>
  /// Returns true when the group list ends up mapped to a change id. A list that is absent from
  /// groupLists counts as resolved only if an earlier call already mapped it.
  /// </summary>
  private bool TryAddChanges(
    string timelineKey,
    ChangeLogSchema changeLogSchema,
    Int32 groupListId,
    Dictionary<Int32, Int32> folderChangeIds,
    Dictionary<Int32, Int32> groupChangeIds,
    Dictionary<Int32, Int32> groupListChangeIds,
    Dictionary<Int32, string> names,
    Dictionary<Int32, SourceGroupList> groupLists,
    Dictionary<Int32, SourceGroup> groups,
    Dictionary<Int32, SourceFolder> folders,
    List<Change> changes,
    Dictionary<string, Int32> groupKeyChangeIds,
    Dictionary<string, Int32> groupListKeyChangeIds,
    ref RandomSequence random,
    ref Int32 changeId
    )
  {
    SourceGroupList groupList;

    if (!groupLists.TryGetValue(groupListId, out groupList))
    {
      return groupListChangeIds.ContainsKey(groupListId);
    }

    // If any member group fails, no group-list change is created and the activity is skipped.
    foreach (var groupId in groupList.GroupIds)
    {
      if (!TryAddGroupChange(timelineKey, changeLogSchema, groupId, folderChangeIds, groupChangeIds,
        names, groups, folders, changes, groupKeyChangeIds, ref random, ref changeId))
      {
        return false;
      }
    }

    var values = groupList.CreateValues(groupChangeIds);
    // The key is built from the member groups' change ids, so two source group lists with the same
    // members share one change rather than creating a duplicate.
    var groupListKey = String.Join(StringTable.Get(21493),
      values.GetValue<Int32[]>(changeLogSchema.GetKey(EntityTypes.GroupList).PropertyName));

    if (groupListKeyChangeIds.ContainsKey(groupListKey))
    {
      var existingChangeId = groupListKeyChangeIds[groupListKey];

      // Removing the processed list makes a later activity with the same list take the early
      // TryGetValue branch, which succeeds through groupListChangeIds.
      groupLists.Remove(groupList.Id);
      groupListChangeIds[groupList.Id] = existingChangeId;

      return true;
    }

    random = random.Next();
    var change = ChangeLogCreator.CreateChange(random, EntityTypes.GroupList, ++changeId, values);

    changes.Add(change);
    groupListKeyChangeIds[groupListKey] = change.Id;
    groupLists.Remove(groupList.Id);
    groupListChangeIds[groupList.Id] = change.Id;

    return true;
  }

  /// <summary>
  /// Creates a folder change the first time a loaded folder is met, then removes it from folders
  /// and maps its id. Later calls for the same folder succeed through folderChangeIds without
  /// adding another change.
  /// </summary>
  private static bool TryAddFolderChange(
    string timelineKey,
    Int32 folderId,
    Dictionary<Int32, Int32> folderChangeIds,
    Dictionary<Int32, SourceFolder> folders,
    List<Change> changes,
    ref RandomSequence random,
    ref Int32 changeId
    )
  {
    SourceFolder folder;

    if (!folders.TryGetValue(folderId, out folder))
    {
      return folderChangeIds.ContainsKey(folderId);
    }

    random = random.Next();
    var change = ChangeLogCreator.CreateChange(random, EntityTypes.Folder, ++changeId, folder.CreateValues(timelineKey));

    changes.Add(change);
    folders.Remove(folder.Id);
    folderChangeIds[folder.Id] = change.Id;

    return true;
  }

  public static EntityKeyItem CreateEntityKey(Change change, ChangeLogSchema schema)
  {
    // Returns null when the schema defines no key property for the change's entity type.
    var keyPropertyName = schema.GetKey(change.EntityType)?.PropertyName;

    if (keyPropertyName != null)
    {
      return new EntityKeyItem(change.EntityType, FormatValue(change.Values.GetValue<object>(keyPropertyName)),
        change.Revision, change.Id);
    }

    return null;
  }

  private static string FormatValue(object value)
  {
    // The invariant culture keeps the formatted key the same on every machine, so 1.5 stays "1.5"
    // rather than becoming "1,5" under some locales.
    return Convert.ToString(value, CultureInfo.InvariantCulture);
  }
}
