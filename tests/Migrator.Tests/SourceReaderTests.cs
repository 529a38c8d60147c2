/*
 * Exercises SourceDatabaseReader against a password-encrypted SQLite source. xUnit builds a new
 * instance for each test, so every test gets its own folder and file from the constructor, and
 * Dispose removes them. Rows are written through the still-open SourceDatabase connection and then
 * read back through the reader, which opens the same path with the same password. Several tests
 * call a reader method before inserting, to show its empty result, and then again after.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Xunit;

namespace Migrator.Tests
{
    /// <summary>
    /// Each reader method that the migration calls, on a password-protected source database.
    /// </summary>
    public sealed class SourceReaderTests : IDisposable
    {
        private const string Password = "pw";
        private static readonly CancellationToken None = CancellationToken.None;
        /// <summary>
        /// A GUID in "N" format (32 hex digits) gives each test its own folder under the temp path.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "migrator-tests", Guid.NewGuid().ToString("N"));
        private readonly SourceDatabase source;
        private readonly SourceDatabaseReader reader;

        public SourceReaderTests()
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "ManicTime.sdf");
            // The source is built first so that the file already exists, keyed and with its
            // schema, when the reader is created for the same path.
            source = new SourceDatabase(path, Password);
            reader = new SourceDatabaseReader(path, Password);
        }

        public void Dispose()
        {
            // The source connection is closed before the folder and its database file are deleted
            // recursively.
            source.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Settings_row_gives_the_database_settings_and_pinned_tags()
        {
            // With no 'settings' row the result is null rather than an empty object.
            Assert.Null(reader.GetDatabaseSettings(None));
            source.Insert("INSERT INTO Setting VALUES ('settings', @Json)", new
            {
                Json = @"{""DatabaseId"":""d1"",""InstanceName"":""Home"",""IsDefaultInstanceName"":false,""UserName"":""ann"",
                    ""UseWindowsUser"":true,""Settings"":{""Theme"":""Dark""},""PinnedTags"":[{},{}]}"
            });

            var settings = reader.GetDatabaseSettings(None);

            // Comparing object arrays checks every mapped field in one assertion.
            Assert.Equal(new object[] { "d1", "Home", false, "ann", true, "Dark" },
                new object[] { settings.DatabaseId, settings.InstanceName, settings.IsDefaultInstanceName, settings.UserName, settings.UseWindowsUser, settings.Settings["Theme"] });
            // The pinned tags come from the same JSON row; its two empty objects give a length of
            // 2.
            Assert.Equal(2, reader.GetPinnedTags(None).Length);
        }

        [Fact]
        public void Timelines_come_with_id_key_name_and_order()
        {
            source.Insert("INSERT INTO Timeline (Id, ObjectKey, Name, SortOrder) VALUES (3, 'ManicTime/Applications', 'Apps', 2)");

            var timeline = reader.GetTimelines(None).Single();

            // The row's TimelineId column is left null, yet TimelineId is expected to be 3, so
            // both it and Id come from the Id column. ObjectKey, Name and SortOrder map to Key,
            // DisplayName and DisplayOrder.
            Assert.Equal(new object[] { 3, 3, "ManicTime/Applications", "Apps", 2 },
                new object[] { timeline.Id, timeline.TimelineId, timeline.Key, timeline.DisplayName, timeline.DisplayOrder });
        }

        [Fact]
        public void Folders_are_read_by_timeline_by_ids_and_by_keys()
        {
            source.Insert("INSERT INTO Folder (Id, ObjectKey, Name, TimelineId) VALUES (1, 'WebSite', 'Web Sites', 3), (2, 'File', 'Files', 3), (5, 'Other', 'Other', 4)");

            // Folders 1 and 2 belong to timeline 3; the results are sorted because the reader's
            // order isn't checked.
            Assert.Equal(new[] { 1, 2 }, reader.GetFolders(3, None).Select(f => f.Id).OrderBy(id => id));
            // Id 9 has no row and is simply left out.
            Assert.Equal(new[] { 2, 5 }, reader.GetFolders(new[] { 2, 5, 9 }, None).Select(f => f.Id).OrderBy(id => id));
            var folder = reader.GetFolders(new[] { "File" }, None).Single();
            Assert.Equal(new object[] { 2, "File", "Files" }, new object[] { folder.Id, folder.Key, folder.DisplayName });
        }

        [Fact]
        public void Groups_are_read_by_ids_and_by_keys_with_their_folder()
        {
            source.Insert(@"INSERT INTO Folder (Id, Name) VALUES (1, 'Computer usage');
                INSERT INTO [Group] (Id, ObjectKey, Name, FolderId) VALUES (10, 'ManicTime/Active', 'Active', 1), (11, 'g', 'G', 1), (12, 'lost', 'Lost', 99)");

            // Group 12 was asked for but is not returned, because its FolderId 99 has no Folder
            // row.
            Assert.Equal(new[] { 10, 11 }, reader.GetGroups(new[] { 10, 11, 12 }, None).Select(g => g.Id).OrderBy(id => id));
            var group = reader.GetGroups(new[] { "ManicTime/Active" }, None).Single();
            Assert.Equal(new object[] { 10, "ManicTime/Active", "Active", 1 }, new object[] { group.Id, group.Key, group.DisplayName, group.FolderId });
        }

        [Fact]
        public void Group_lists_are_read_by_ids()
        {
            source.Insert("INSERT INTO GroupList (Id, Name) VALUES (7, 'a'), (8, 'b')");

            var groupList = reader.GetGroupLists(new[] { 7 }, None).Single();

            Assert.Equal(7, groupList.Id);
            // No group refers to list 7, so its GroupIds are empty.
            Assert.Empty(groupList.GroupIds);
        }

        [Fact]
        public void Activities_of_a_timeline_come_with_their_times()
        {
            source.Insert(@"INSERT INTO Activity (Id, StartTime, EndTime, TimelineId)
                VALUES (100, '2020-01-02 03:04:05', '2020-01-02 04:00:00', 3), (101, '2020-01-03 00:00:00', '2020-01-03 01:00:00', 4)");

            // Activity 101 is on timeline 4, so only activity 100 comes back.
            var activity = reader.GetActivities(3, None).Single();

            Assert.Equal(100, activity.Id);
            // The stored text comes back as the same clock time through .DateTime, whatever offset
            // the value carries.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), activity.StartTime.DateTime);
            Assert.Equal(new DateTime(2020, 1, 2, 4, 0, 0), activity.EndTime.DateTime);
        }

        [Fact]
        public void Sequence_value_is_read_by_name()
        {
            source.Insert("INSERT INTO UserSequences VALUES ('Restoring users', 4)");

            Assert.Equal(4, reader.GetSequenceValue("Restoring users", None));
            // An unknown name yields null, not 0.
            Assert.Null(reader.GetSequenceValue("Other", None));
        }

        [Fact]
        public void Client_options_give_the_recent_searches_and_quickbooks_settings()
        {
            Assert.Null(reader.GetRecentSearches(None));
            source.Insert(@"INSERT INTO ClientOptionValue VALUES ('RecentSearches', '{""Searches"":[{""ViewTimelineID"":3,""Value"":""report""}]}'),
                ('PluginQuickbooksOnlineExportSettings', '{}')");

            var search = reader.GetRecentSearches(None).Searches.Single();

            Assert.Equal(new object[] { 3, "report" }, new object[] { search.ViewTimelineID, search.Value });
            // An empty JSON object is enough for the QuickBooks settings to be non-null.
            Assert.NotNull(reader.GetQuickBooksExportSettings(None));
        }

        [Fact]
        public void Timesheets_are_read_from_their_json()
        {
            source.Insert(@"INSERT INTO TimeSheet VALUES ('{""Name"":""Weekly"",""DateRangeViewSave"":{""DateRangeType"":1,""From"":0,""To"":7}}')");

            var timesheet = reader.GetTimeSheets(None).Single();

            Assert.Equal("Weekly", timesheet.Name);
            // The JSON DateRangeType of 1 reads as SourceDateRangeType.Week.
            Assert.Equal(SourceDateRangeType.Week, timesheet.DateRangeViewSave.DateRangeType);
        }

        [Fact]
        public void Tag_shortcuts_are_read_from_their_json()
        {
            source.Insert(@"INSERT INTO TagShortcut VALUES ('{""TagGroups"":[""client, project""],""Notes"":""n"",""Key"":""k""}')");

            var shortcut = reader.GetTagShortcuts(None).Single();

            // The one-letter JSON Key "k" is read as the char 'k'.
            Assert.Equal(new object[] { "client, project", "n", 'k' }, new object[] { shortcut.TagGroups.Single(), shortcut.Notes, shortcut.Key });
        }

        [Fact]
        public void Tag_source_documents_take_their_type_and_id_from_their_columns()
        {
            source.Insert(@"INSERT INTO TagSourceInstanceDocument VALUES ('{""Name"":""Jira"",""DocumentId"":1}', 2, 42);
                INSERT INTO TagSourceInstanceCacheDocument VALUES ('{""TagSourceInstanceId"":42,""Tags"":[{""Tags"":[""a""]}]}', 2, 43)");

            var instance = reader.ReadAllTagSourceInstanceDocuments(None).Single();
            var cache = reader.ReadAllTagSourceInstanceCacheDocuments(None).Single();

            // The JSON says DocumentId 1, but 42 is expected, so the Id column overrides it.
            // TagSource 2 also comes from its column.
            Assert.Equal(new object[] { "Jira", 42, 2 }, new object[] { instance.Name, instance.DocumentId, (int)instance.TagSource });
            // The cache Id 43 comes from its BIGINT column as a long, while TagSourceInstanceId 42
            // comes from the JSON.
            Assert.Equal(new object[] { 43L, 42, 2, "a" }, new object[] { cache.Id, cache.TagSourceInstanceId, (int)cache.TagSource, cache.Tags.Single().Tags.Single() });
        }

        [Fact]
        public void Servers_their_documents_and_timeline_shares()
        {
            // The timeline row, together with the TagSourceInstance on timeline 3 whose data holds
            // ServerId 4, is what later yields one timeline share.
            source.Insert(@"INSERT INTO HttpAuthentication (ClientKey, ClientName, ClientSecret, StatusTracker_Info, Address) VALUES ('k', 'c', 's', 'i', 'https://server');
                INSERT INTO Timeline (TimelineId, SequenceId) VALUES (3, 1);
                INSERT INTO TagSourceInstance VALUES (3, 2, '{""ServerId"":4}')");
            // The schema has no Documents table yet, and the reader gives an empty result instead
            // of failing.
            Assert.Empty(reader.GetServerDocuments(None));
            source.Insert(@"CREATE TABLE Documents (DocumentId INT, Content NTEXT, Type NVARCHAR(100), DocumentVersion INT, LastWriteTime DATETIME);
                INSERT INTO Documents VALUES (1, '{""ServerId"":4,""FileName"":""f""}', 'Server', 1, '2021-05-06 07:08:09')");

            var server = reader.GetServers(None).Single();
            var document = reader.GetServerDocuments(None).Single();
            var share = reader.GetTimelineShares(None).Single();

            Assert.Equal(new[] { "k", "c", "s", "i", "https://server" }, new[] { server.ClientKey, server.ClientName, server.ClientSecret, server.StatusTrackerInfo, server.Address });
            Assert.Equal(new object[] { 4, "f", new DateTime(2021, 5, 6, 7, 8, 9) }, new object[] { document.ServerId, document.FileName, document.LastWriteTime });
            // The share carries the instance's raw JSON text along with the ServerId parsed from
            // it.
            Assert.Equal(new object[] { 3, @"{""ServerId"":4}", 4 }, new object[] { share.TimelineId, share.Data, share.ServerId });
        }
    }
}
