using System;
using System.Collections.Generic;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Timelines.ChangeLogs;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
  #region Nested Type: SourceActivity

  /// <summary>
  /// Read-only snapshot of one activity row from the source database; TextData holds the raw XML
  /// read by SourceEntityTextDataHelper.
  /// </summary>
  public class SourceActivity
  {
    private int _activityId;
    private readonly string _displayName;
    private readonly int? _groupId;
    private readonly int? _groupListId;
    private DateTimeOffset _startTime;
    private DateTimeOffset _endTime;
    private readonly string _textData;

    public int ActivityId { get { return _activityId; } }

    public string DisplayName { get { return _displayName; } }

    public int? GroupId { get { return _groupId; } }

    public int? GroupListId { get { return _groupListId; } }

    public DateTimeOffset StartTime { get { return _startTime; } private set { _startTime = value; } }

    public DateTimeOffset EndTime { get { return _endTime; } private set { _endTime = value; } }

    public string TextData { get { return _textData; } }

    public int Id { get { return _activityId; } private set { _activityId = value; } }

    /// <summary>
    /// Used by Dapper, which fills the record from the reader's columns.
    /// </summary>
    private SourceActivity()
    {
    }

    /// <summary>
    /// Start and end times are stored as given; nothing here checks that the end comes after the
    /// start.
    /// </summary>
    public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
    {
      _activityId = activityId;
      _displayName = displayName;
      _groupId = groupId;
      _groupListId = groupListId;
      _startTime = startTime;
      _endTime = endTime;
      _textData = textData;
    }

    /// <summary>
    /// The activity's values in the timeline's change log: its group and group list by their
    /// change ids, which must be written first, its name (the group's when it has none of its own)
    /// and the values of its text data.
    /// </summary>
    public EntityValues CreateValues(string timelineKey, Dictionary<int, string> names, Dictionary<int, int> groupChangeIds,
      Dictionary<int, int> groupListChangeIds, Dictionary<int, int> activityChangeIds)
    {
      var values = new EntityValues { { "StartTime", StartTime }, { "EndTime", EndTime } };
      values["Name"] = DisplayName ?? (GroupId.HasValue ? names.GetValueOrDefault(GroupId.Value) : null);
      if (GroupId.HasValue)
      {
        values["GroupId"] = groupChangeIds[GroupId.Value];
      }
      if (GroupListId.HasValue)
      {
        values["GroupListId"] = groupListChangeIds[GroupListId.Value];
      }
      foreach (var value in SourceEntityTextDataHelper.GetMappedValuesFromTextData(TextData, activityChangeIds))
      {
        values[value.Key] = value.Value;
      }
      return values;
    }
  }

  #endregion
}
