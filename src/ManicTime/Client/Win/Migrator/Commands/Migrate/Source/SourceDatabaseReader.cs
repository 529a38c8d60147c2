/*
 * Reads a source SQL Server Compact database so its data can be migrated: timelines, folders,
 * groups, group lists, activities, statistics, timesheets, timeline shortcuts and several JSON
 * values from the Setting table. Each public method opens its own connection through
 * OpenConnection with the caller's token and checks cancellation once before querying. It runs one
 * query, mapped by Dapper, and disposes the connection when done. The only shared state is the
 * connection string built in the constructor. Methods returning IEnumerable are iterators, so
 * their connection opens only when the caller starts enumerating and closes when enumeration ends
 * or the enumerator is disposed. Methods returning single objects run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dapper;
using Oblatix.ManicTime.Shared.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;
using System.Data.SqlServerCe;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		/// <summary>
		/// Built once by the constructor and used by every method through OpenConnection; each call
		/// gets a fresh connection from it.
		/// </summary>
		private readonly string connectionString;

		public SourceDatabaseReader(string databasePath, string databasePassword)
		{
			// A password is wrapped in double quotes with any inner quote doubled, so a password
			// ab"c becomes Password="ab""c". A null or empty password adds no Password part,
			// leaving only the Data Source entry.
			connectionString = $"Data Source={databasePath};"
				+ (string.IsNullOrEmpty(databasePassword) ? string.Empty : "Password=\"" + databasePassword.Replace("\"", "\"\"") + "\"");
		}

		public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
		{
			// The log scope is opened before the connection and disposed after it, so it covers
			// opening, querying and deserializing.
			using (var logEntry = OperationScope.Begin("Database settings", null))
				using (var connection = OpenConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var sql = $"SELECT Value FROM Setting WHERE [Name] = 'settings'";

					// ExecuteScalar gives null both when no row named 'settings' exists and when
					// its Value is null, and both cases return null below.
					var settingJson = connection.ExecuteScalar<string>(sql);

					var databaseSettings = settingJson == null ? null : JsonConvert.DeserializeObject<SourceDatabaseSettings>(settingJson, JsonSettingsProvider.GetSettings());

					return databaseSettings;
				}
		}

		/// <summary>
		/// Being an iterator, nothing here runs until the first MoveNext. A caller that stops early
		/// still closes the connection when the enumerator is disposed.
		/// </summary>
		public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var sql = "SELECT Id, ObjectKey, [Guid], Name, Description, SortOrder, ParentTimelineId, CanToggleContinuousTiming FROM Timeline";

				// Cancellation is checked only once, before the query. Rows already being streamed
				// are not stopped by a later cancel.
				foreach (var item in connection.Query<SourceTimeline>(sql))
					yield return item;
			}
		}

		/// <summary>
		/// Returns only the folders whose TimelineId equals the argument. An id that matches no row
		/// gives an empty sequence, not an error.
		/// </summary>
		public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var sql = "SELECT Id, ObjectKey, [Guid], Name, Description, TimelineId FROM Folder WHERE TimelineId = @timelineId";

				var parameters = new
				{
					timelineId
				};

				// Dapper binds the anonymous object's timelineId property to @timelineId by name.
				foreach (var item in connection.Query<SourceFolder>(sql, parameters))
					yield return item;
			}
		}

		public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var parameters = new
				{
					FolderIds = folderIds
				};

				// Dapper expands an array parameter used with IN into one parameter per element,
				// so ids {3, 7} become IN (@FolderIds1, @FolderIds2).
				var sql = @"
							SELECT Id, ObjectKey, [Guid], Name, Description, TimelineId
							FROM Folder
							WHERE Folder.Id IN @FolderIds";

				foreach (var item in connection.Query<SourceFolder>(sql, parameters))
					yield return item;
			}
		}

		/// <summary>
		/// Same query as the id overload but matched on ObjectKey. Keys that match no folder are
		/// simply absent from the result, so the result can be shorter than the input.
		/// </summary>
		public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var parameters = new
				{
					FolderKeys = folderKeys
				};

				var sql = @"
							SELECT Id, ObjectKey, [Guid], Name, Description, TimelineId
							FROM Folder
							WHERE ObjectKey IN @FolderKeys";

				foreach (var item in connection.Query<SourceFolder>(sql, parameters))
					yield return item;
			}
		}

		public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// The INNER JOIN drops any group whose FolderId matches no Folder row, and for
				// each group returned it adds the folder's name and Guid as FolderName and
				// FolderGuid.
				var sql = @"
							SELECT g.Id, g.ObjectKey, g.[Guid], g.Name, g.Description, g.GroupListId, g.FolderId, f.Name AS FolderName, f.[Guid] AS FolderGuid
							FROM [Group] g
							INNER JOIN Folder f ON f.Id = g.FolderId
							WHERE g.Id IN @GroupIds";

				var parameters = new
				{
					GroupIds = groupIds
				};

				foreach (var item in connection.Query<SourceGroup>(sql, parameters))
					yield return item;
			}
		}

		public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Same columns and join as the id overload, selected by group ObjectKey instead of
				// Id.
				var sql = @"
							SELECT g.Id, g.ObjectKey, g.[Guid], g.Name, g.Description, g.GroupListId, g.FolderId, f.Name AS FolderName, f.[Guid] AS FolderGuid
							FROM [Group] g
							INNER JOIN Folder f ON f.Id = g.FolderId
							WHERE g.ObjectKey IN @GroupKeys";

				var parameters = new
				{
					GroupKeys = groupKeys
				};

				foreach (var item in connection.Query<SourceGroup>(sql, parameters))
					yield return item;
			}
		}

		public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// The ids are joined into the SQL text itself rather than bound, so {3, 7} gives
				// the clause IN (3,7).
				var expressionParameter = string.Join(",", groupListIds);

				var sql = @"
							SELECT gl.Id, gl.ObjectKey, gl.[Guid], gl.Name, gl.Description
							FROM GroupList gl
							WHERE gl.Id IN (" + expressionParameter + ")";

				foreach (var item in connection.Query<SourceGroupList>(sql))
					yield return item;
			}
		}

		public int CountActivities(int timelineId, CancellationToken cancellationToken)
		{
			// Unlike GetActivities, this runs immediately and returns a single number, so it can
			// be called before streaming a timeline's activities.
			using (var logEntry = OperationScope.Begin("Activities", null))
				using (var connection = OpenConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var sql = $"SELECT COUNT(*) FROM Activity WHERE TimelineId = {timelineId}";

					// COUNT(*) always yields one row, so the result is 0, not null, for a timeline
					// with no activities.
					var count = connection.ExecuteScalar<int>(sql);

					return count;
				}
		}

		/// <summary>
		/// Streams every activity of one timeline in whatever order the database returns them. No
		/// ORDER BY is given.
		/// </summary>
		public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var sql = @"SELECT Id, ObjectKey, [Guid], StartTime, EndTime, TimelineId
							FROM Activity
							WHERE TimelineId = @TimelineId";

				var parameters = new
				{
					TimelineId = timelineId,
				};

				foreach (var item in connection.Query<SourceActivity>(sql, parameters))
					yield return item;
			}
		}

		/// <summary>
		/// Opening the connection is the whole check. A wrong or missing password makes
		/// OpenConnection throw, and nothing is queried afterwards.
		/// </summary>
		public void AssertPassword(CancellationToken cancellationToken)
		{
			// The opened connection is disposed at once. The cancellation check only runs after
			// the password has been accepted.
			using (OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();
			}
		}

		public IEnumerable<SourceDbGroupStatistics> GetStatisticsGroupsWithStatistics(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// With the LEFT OUTER JOIN, a statistics group that has n statistics yields n
				// rows. A group with none yields one row whose s columns are null.
				var sql = @"
					SELECT sg.Id, sg.Name, sg.StartTime, sg.EndTime, sg.SobIds, sg.ActivityIds, s.Id, s.ObjectKey, s.[Guid], s.TimelineId
					FROM StatisticsGroup sg
					LEFT OUTER JOIN Statistics s ON s.StatisticsGroupId = sg.Id
					";

				foreach (var item in connection.Query<SourceDbGroupStatistics>(sql))
					yield return item;
			}
		}

		public IEnumerable<SourceDbTopStatistics> GetTopGroupStatistics(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Reads every row of TopGroupStatistics with no filter; the key lists come back as
				// stored column values for the caller to interpret.
				var sql = @"
					SELECT tgs.Id, tgs.Name, tgs.StartTime, tgs.EndTime, tgs.Description, tgs.StatisticsGroupId, tgs.GroupId, tgs.StartActivityId, tgs.EndActivityId, tgs.NumberOfActivities, tgs.NumberOfActivities, tgs.ActivityKeys, tgs.NumberOfGroups, tgs.GroupKeys
					FROM TopGroupStatistics tgs
					";

				foreach (var item in connection.Query<SourceDbTopStatistics>(sql))
					yield return item;
			}
		}

		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Returns each StatisticsGroup row with only its id, name and timeline.
				var sql = @"
					SELECT sg.Id, sg.Name, sg.TimelineId
					FROM StatisticsGroup sg
					";

				foreach (var item in connection.Query<SourceDbGroupStatisticsGroup>(sql))
					yield return item;
			}
		}

		/// <summary>
		/// The groups and folders that the given statistics count, one row each.
		/// </summary>
		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(int[] groupStatisticsIds, CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var sql = @"
					SELECT GroupStatisticsGroupId, GroupStatisticsId, GroupId, FolderId
					FROM GroupStatisticsGroup
					WHERE GroupStatisticsId IN @GroupStatisticsIds";

				// The ids are expanded into an IN list by Dapper, just as in the folder and group
				// lookups.
				foreach (var item in connection.Query<SourceDbGroupStatisticsGroup>(sql, new { GroupStatisticsIds = groupStatisticsIds }))
					yield return item;
			}
		}

		public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Reads all Statistics rows unfiltered, including the StatisticsGroupId that links
				// each one to a StatisticsGroup row.
				var sql = @"
					SELECT s.Id, s.Name, s.ObjectKey, s.[Guid], s.AllowMultiselect, s.StatisticsGroupId, s.TimelineId 
					FROM Statistics s
					";

				foreach (var item in connection.Query<SourceDbStatistics>(sql))
					yield return item;
			}
		}

		public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Reads from the StatisticsSubGroup table, not StatisticsGroup, and maps the rows
				// to SourceDbStatisticsGroup.
				var sql = @"
					SELECT sg.Id, sg.Name, sg.Description, sg.ObjectKey, sg.[Guid], sg.TimelineId
					FROM StatisticsSubGroup sg
					";

				foreach (var item in connection.Query<SourceDbStatisticsGroup>(sql))
					yield return item;
			}
		}

		public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Reads every timesheet across all timelines; TimelineId is returned so the caller
				// can sort them by timeline.
				var sql = "SELECT Id, ObjectKey, [Guid], Name, Description, StartDate, EndDate, TimelineId FROM Timesheet";

				foreach (var item in connection.Query<SourceTimeSheet>(sql))
					yield return item;
			}
		}

		public IEnumerable<SourceTagShortcut> GetTimelineShortcuts(CancellationToken cancellationToken)
		{
			using (var connection = OpenConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// The Key column is written in brackets, and the Event and Data columns are
				// returned as stored for the caller to handle.
				var sql = @"SELECT
								Id,
								ObjectKey,
								Guid,
								TimelineId,
								Name,
								Keyboard,
								[Key],
								Ordinal,
								Event,
								Data
							FROM
								TimelineShortcut";

				foreach (var item in connection.Query<SourceTagShortcut>(sql))
					yield return item;
			}
		}

		/// <summary>
		/// Unlike the other methods here, this returns an array and not a lazy sequence. The
		/// connection is closed before the caller sees any result.
		/// </summary>
		public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
		{
			using (var logEntry = OperationScope.Begin("Pinned tags", null))
				using (var connection = OpenConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Reads the same 'settings' row as GetDatabaseSettings but deserializes it
					// into a different document type. Only the pinned tag part is kept.
					var sql = $"SELECT Value FROM Setting WHERE [Name] = 'settings'";

					var settingJson = connection.ExecuteScalar<string>(sql);

					// A missing 'settings' row returns null rather than an empty array.
					if (settingJson == null)
						return null;

					var result = JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(settingJson, JsonSettingsProvider.GetSettings());

					return result.PinnedTags;
				}
		}

		public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
		{
			using (var logEntry = OperationScope.Begin("Last active tag controller", null))
				using (var connection = OpenConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Each of the last-used methods reads its own named Setting row. A missing row
					// or null value returns null instead of a default object.
					var sql = $"SELECT Value FROM Setting WHERE [Name] = 'last_controller'";

					var settingJson = connection.ExecuteScalar<string>(sql);

					return settingJson == null ? null : JsonConvert.DeserializeObject<SourceLastActiveTagController>(settingJson, JsonSettingsProvider.GetSettings());
				}
		}

		public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
		{
			using (var logEntry = OperationScope.Begin("Last stopwatch tag", null))
				using (var connection = OpenConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Returns the last stopwatch tag stored under 'last_stopWatch', using the
					// shared JSON settings, or null if the row is missing.
					var sql = $"SELECT Value FROM Setting WHERE [Name] = 'last_stopWatch'";

					var settingJson = connection.ExecuteScalar<string>(sql);

					return settingJson == null ? null : JsonConvert.DeserializeObject<SourceLastStopwatchTag>(settingJson, JsonSettingsProvider.GetSettings());
				}
		}

		public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
		{
			using (var logEntry = OperationScope.Begin("Last used timer durations", null))
				using (var connection = OpenConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Returns the last timer durations stored under 'last_timer', using the shared
					// JSON settings, or null if the row is missing.
					var sql = $"SELECT Value FROM Setting WHERE [Name] = 'last_timer'";

					var settingJson = connection.ExecuteScalar<string>(sql);

					return settingJson == null ? null : JsonConvert.DeserializeObject<SourceLastTimerDurations>(settingJson, JsonSettingsProvider.GetSettings());
				}
		}
	}
}
