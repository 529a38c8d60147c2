/*
 * End-to-end tests of the migrator. Most tests build a source database in a TestProgram's data
 * directory through SourceDatabase inserts, run MigrateAsync, check its exit code and then open
 * the SQLite target it wrote. Target data is read back through Documents, as the JSON documents of
 * one name in Key order, and through Changes, as a change log's content joined to its change rows.
 * A few tests call migration helpers directly and fill a MigrationInfo's source-to-target maps by
 * hand. Expected values are built as strings, so one assertion checks both order and content.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases.Sql.Timelines;
using Xunit;

namespace Migrator.Tests
{
    public class MigrationTests
    {
        /// <summary>
        /// Inserts one hour-long activity, taking Id and TimelineId from the object passed with it,
        /// so every test that needs activities shares this statement.
        /// </summary>
        private const string Activity = "INSERT INTO Activity (Id, StartTime, EndTime, TimelineId) VALUES (@Id, '2020-01-01 10:00:00', '2020-01-01 11:00:00', @TimelineId)";

        /// <summary>
        /// Each expected string ends in two spaces because SourceAddress and Properties are
        /// expected to be empty for these timelines, while the timeline's type becomes both
        /// TimelineKey and SchemaName.
        /// </summary>
        [Fact]
        public async Task Each_timeline_becomes_a_view_timeline_with_its_key_schema_name_and_order()
        {
            using (var program = new TestProgram())
            {
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert("INSERT INTO Timeline (Id, ObjectKey, Name, SortOrder) VALUES (1, 'Application', 'Apps', 2), (2, 'Calendar', 'Work', 5)");

                // An exit code of 0 marks a successful run; the failing case below expects 1.
                Assert.Equal(0, await program.MigrateAsync());

                // By default the target database is expected in the data directory, and Documents
                // returns Key order, so Application comes before Calendar.
                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                    Assert.Equal(new[] { "Application Application Apps 2  ", "Calendar Calendar Work 5  " }, Documents(target, "ViewTimeline")
                        .Select(x => $"{x["TimelineKey"]} {x["SchemaName"]} {x["DisplayName"]} {x["DisplayOrder"]} {x["SourceAddress"]} {x["Properties"]}"));
            }
        }

        [Fact]
        public void Plugin_timelines_take_their_key_address_and_properties_from_their_plugin_helper()
        {
            // The helpers are called directly: the source query reads no plugin key, and the plugins
            // are told apart by the hashes of their hidden names.
            var info = new MigrationInfo();
            // Source server 12 maps to the target server id "server"; the timeline's address has
            // the form serverId:timelineKey, here 12:abc.
            info.SourceServerIdToTargetServerIdMap[12] = "server";
            var timeline = new SourceTimeline(5, "Tags", "Shared", 0, null, "plugin", "12:abc", 0, null);

            // The key is the part after the colon, and the address swaps the source server id for
            // its mapped target id, so 12:abc becomes server:abc.
            Assert.True(ServerTimelineHelper.MigrateTargetValues(timeline, out var key, out var address, info));
            Assert.Equal(new[] { "abc", "server:abc" }, new[] { key, address });
            // Once a migrated timeline already holds key abc, the same plugin timeline is expected
            // to be refused as a duplicate.
            info.SourceTimelineIdToTargetTimelineMap[1] = new ViewTimeline { TimelineKey = "abc" };
            Assert.False(ServerTimelineHelper.MigrateTargetValues(timeline, out key, out address, info));

            // The calendar helper takes the account email as both the key and the AccountEmail
            // property, and the title as CalendarName.
            Assert.True(GoogleCalendarHelper.MigrateTargetValues("{\"AccountEmail\":\"a@b.c\",\"Title\":\"Work\"}", out key, out var properties));
            Assert.Equal(new[] { "a@b.c", "Work", "a@b.c" }, new[] { key, properties["CalendarName"], properties["AccountEmail"] });

            // When a plugin key is passed in, the generic helper returns that key, keeps the
            // source address as it is, takes the schema from the timeline's type and gives no
            // properties.
            Assert.True(TimelinePluginsHelper.MigrateTargetValues(timeline, "key", info, out key, out address, out var schema, out properties));
            Assert.Equal(new[] { "key", "12:abc", "Tags" }, new[] { key, address, schema });
            Assert.Null(properties);
        }

        [Fact]
        public async Task Each_timeline_with_activities_gets_a_change_log_of_its_folders_groups_and_activities_once_each_in_order()
        {
            using (var program = new TestProgram())
            {
                using (var source = Source(program, "ManicTime.sdf"))
                {
                    // Computer usage gets two folders, with four groups in the first, and a single
                    // activity. The application timeline gets 120 activities, more than one chunk
                    // of 100. The calendar timeline gets nothing.
                    source.Insert(@"INSERT INTO Timeline (Id, ObjectKey, Name, SortOrder) VALUES (1, 'ComputerUsage', 'Usage', 1), (2, 'Application', 'Apps', 2), (3, 'Calendar', 'Empty', 3);
                        INSERT INTO Folder (Id, ObjectKey, Name, TimelineId) VALUES (10, 'usage', 'Usage', 1), (11, 'other', 'Other', 1);
                        INSERT INTO [Group] (Id, ObjectKey, Name, FolderId) VALUES (100, 'ManicTime/Active', 'Active', 10), (101, 'ManicTime/Away', 'Away', 10),
                          (102, 'ManicTime/SessionLocked', 'Locked', 10), (103, 'ManicTime/PowerOff', 'Off', 10)");
                    source.Insert(Activity, new { Id = 1, TimelineId = 1 });
                    // One activity for each object in the sequence, all of them on the application
                    // timeline.
                    source.Insert(Activity, Enumerable.Range(1000, 120).Select(x => new { Id = x, TimelineId = 2 }));
                }

                Assert.Equal(0, await program.MigrateAsync());

                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                {
                    // The application timeline's change log is written first; the empty timeline
                    // gets none.
                    var logs = Documents(target, "ChangeLogDto");
                    // LastChangeId counts the changes written. The application log has 120, one
                    // per activity. Computer usage has 7: two folders, plus four groups, plus one
                    // activity.
                    Assert.Equal(new[] { "Application 120", "ComputerUsage 7" }, logs.Select(x => $"{x["ViewTimelineKey"]} {x["LastChangeId"]}"));

                    // Documents are in Key order, so the computer usage log is the second one.
                    var usage = Changes(target, (string)logs[1]["Id"]);
                    // Each folder is followed by its groups before the next folder comes. The
                    // groups are expected to carry FolderId 1, and folder and activity entries
                    // carry no FolderId, hence the trailing spaces.
                    Assert.Equal(new[] { "Folder usage ", "Group ManicTime/Active 1", "Group ManicTime/Away 1", "Group ManicTime/SessionLocked 1",
                            "Group ManicTime/PowerOff 1", "Folder other ", "Activity  " },
                        usage.Select(x => $"{x["EntityType"]} {x["Values"]["Key"]} {x["Values"]["FolderId"]}"));
                    var applications = Changes(target, (string)logs[0]["Id"]);
                    // Source activity ids 1000 to 1119 are not kept: change ids run from 1 to 120.
                    Assert.Equal(Enumerable.Range(1, 120), applications.Select(x => (int)x["Id"]));
                    // Every change made from an application activity is expected to be an
                    // EventChange.
                    Assert.All(applications, x => Assert.Equal("EventChange", (string)x["Kind"]));

                    // The same numbering and ordering rules are checked on both logs.
                    foreach (var changes in new[] { usage, applications })
                    {
                        // Change ids start at 1 and leave no gap.
                        Assert.Equal(Enumerable.Range(1, changes.Length), changes.Select(x => (int)x["Id"]));
                        // Changes reads rows in sequence order, so this checks that the sequences
                        // of the flattened changes never decrease, including inside a chunk row.
                        Assert.Equal(changes.Select(x => (long)x["Sequence"]).OrderBy(x => x), changes.Select(x => (long)x["Sequence"]));
                    }

                    // Each change log's sequence stands at its last content row: a chunk of 100
                    // changes, then one row each for the last 20.
                    Assert.Equal(new[] { 21L, 7L }, logs.Select(x => target.QuerySingle<long>(
                        $"select Value from MTSequence where Name = @Name and Value = (select max(Id) from {EntityNameHelper.GetContentTableName((string)x["Id"])})",
                        new { Name = TargetCoreDatabase.GetContentSequenceName((string)x["Id"]) })));
                }
            }
        }

        [Theory]
        [InlineData(false, "someone", true)]
        [InlineData(true, "someone", false)]
        [InlineData(true, null, true)]
        public async Task Database_settings_reach_the_target_and_the_user_name_the_settings_unless_it_is_another_windows_user(bool useWindowsUser, string userName, bool copied)
        {
            // A null user name is replaced by the current Windows account's name, so that case
            // counts as the same user and is expected to be copied even with UseWindowsUser set.
            userName = userName ?? WindowsIdentity.GetCurrent().Name;
            using (var program = new TestProgram())
            {
                // The source settings row holds a database id, the user name, the Windows-user
                // flag and a nested settings object.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert("INSERT INTO Setting (Name, Value) VALUES ('settings', @Value)", new
                    {
                        Value = JsonConvert.SerializeObject(new { DatabaseId = "d", UserName = userName, UseWindowsUser = useWindowsUser, Settings = new { WeekStart = 1 } })
                    });

                // The program's services with their own settings source, to read the settings after
                // the run.
                var settings = new MigratorSettingsSource(new DynamicSettings()
                    .Set(AppSettingKey.DataDirectory, program.DataDir)
                    .Set(AppSettingKey.DatabaseDirectory, program.TempDir));
                // The settings source is registered under both types, so the startup services read
                // and update this one instance and the test can inspect it afterwards.
                var services = new ApplicationConfigurator()
                    .WithInstance(settings, typeof(MemorySettingsSource), typeof(IDynamicSettingsSourceUpdater))
                    .WithInstance(new StartupServiceRegistry().AddMigrateCommandStartupServices(), typeof(IStartupServiceRegistry))
                    .Configure();
                // Running the migrate command's startup services is expected to end with Continue.
                Assert.Equal(StartupServiceStartResult.Continue, await services.Resolve<StartupServiceController>().Start(CancellationToken.None));

                // The user name is expected under this settings entry only when Windows users are
                // off or the name is the current account's; otherwise the entry is null.
                Assert.Equal(copied ? userName : null, settings.Settings[StringTable.Get(21389)]);
                // With DatabaseDirectory set to TempDir, the target file is expected inside a
                // folder of the same name there, not in the data directory.
                using (var target = Open(Path.Combine(program.TempDir, "ManicTimeCore.db", "ManicTimeCore.db")))
                    Assert.Equal(1, (int)Documents(target, "DatabaseSettings").Single()["Settings"]["WeekStart"]);
            }
        }

        [Theory]
        [InlineData]
        [InlineData("-sourceDatabaseFile", "Old.sdf")]
        public async Task A_migration_ends_at_100_percent_with_the_target_in_the_data_directory_and_deletes_only_a_default_source(params string[] args)
        {
            using (var program = new TestProgram())
            {
                // Without arguments the default source file is used; otherwise args[1] is the file
                // named after -sourceDatabaseFile.
                var sourcePath = Path.Combine(program.DataDir, args.Length == 0 ? "ManicTime.sdf" : args[1]);
                // The full path passes through Source unchanged, because Path.Combine returns a
                // rooted second argument as it is.
                using (var source = Source(program, sourcePath))
                    source.Insert("INSERT INTO Timeline (Id, ObjectKey, Name, SortOrder) VALUES (1, 'Application', 'Apps', 1)").Insert(Activity, new { Id = 1, TimelineId = 1 });

                Assert.Equal(0, await program.MigrateAsync(args));

                var files = new List<string> { Path.Combine(program.DataDir, "ManicTimeCore.db") };
                // A source named on the command line is expected to remain, while the default
                // source is expected to be deleted, leaving only the target.
                if (args.Length > 0)
                    files.Add(sourcePath);
                // Both lists are sorted, so only the set of files is compared, not the order in
                // which they are listed.
                Assert.Equal(files.OrderBy(x => x), Directory.GetFiles(program.DataDir).OrderBy(x => x));
                // Progress lines read as N% - migrated; every percentage printed is collected in
                // output order.
                var percentages = Regex.Matches(program.Output, @"(\d+)% - migrated").Cast<Match>().Select(x => int.Parse(x.Groups[1].Value)).ToArray();
                Assert.Equal(100, percentages.Last());
                // A list that equals its sorted copy never decreases, so progress is checked to be
                // non-decreasing as well as to end at 100.
                Assert.Equal(percentages.OrderBy(x => x), percentages);
            }
        }

        [Fact]
        public async Task A_failed_migration_names_the_missing_critical_key_and_leaves_no_target_in_the_data_directory()
        {
            using (var program = new TestProgram())
            {
                var sourcePath = Path.Combine(program.DataDir, "ManicTime.sdf");
                // The document timeline has an activity and a File folder but no 'Web Site'
                // folder, and the run is expected to fail on that missing key.
                using (var source = Source(program, sourcePath))
                    source.Insert("INSERT INTO Timeline (Id, ObjectKey, Name) VALUES (1, 'Document', 'Documents'); INSERT INTO Folder (Id, ObjectKey, Name) VALUES (2, 'File', 'Files')")
                        .Insert(Activity, new { Id = 1, TimelineId = 1 });

                // Exit code 1 marks the failed run.
                Assert.Equal(1, await program.MigrateAsync());

                Assert.Contains("following keys 'Web Site'", program.Output);
                // Only the source remains: the failure leaves no target file behind.
                Assert.Equal(new[] { sourcePath }, Directory.GetFiles(program.DataDir));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task The_settings_hold_the_tag_shortcuts_the_pinned_tags_and_the_users_count_and_empty_pinned_tags_but_no_empty_shortcuts(bool withShortcuts)
        {
            using (var program = new TestProgram())
            {
                using (var source = Source(program, "ManicTime.sdf"))
                {
                    // With shortcuts, the pinned tags hold one tag; without them, the pinned tags
                    // are an empty array, which is expected to be kept.
                    source.Insert("INSERT INTO Setting (Name, Value) VALUES ('settings', @Value)", new { Value = withShortcuts ? "{\"PinnedTags\":[{\"Name\":\"p\"}]}" : "{\"PinnedTags\":[]}" });
                    // Two shortcuts, the second one without Notes, and a users count of 3 stored
                    // under the UserSequences row named 'Restoring users'.
                    if (withShortcuts)
                        source.Insert(@"INSERT INTO TagShortcut (Data) VALUES ('{""TagGroups"":[""a"",""b""],""Notes"":""n"",""Key"":""x""}'), ('{""TagGroups"":[""c""],""Key"":""y""}');
                            INSERT INTO UserSequences (Name, Value) VALUES ('Restoring users', 3)");
                }

                Assert.Equal(0, await program.MigrateAsync());

                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                {
                    // The settings document's Values are compared as compact JSON, so property
                    // order matters too.
                    var settings = Documents(target, "DynamicSettings").Single()["Values"];
                    // TagGroups is renamed Tags and a missing Notes becomes null. Without
                    // shortcuts, neither TagShortcuts nor UsersCount appears.
                    Assert.Equal(withShortcuts
                        ? @"{""UsersCount"":3,""TagShortcuts"":[{""Tags"":[""a"",""b""],""Notes"":""n"",""Key"":""x""},{""Tags"":[""c""],""Notes"":null,""Key"":""y""}],""PinnedTags"":[{""Name"":""p""}]}"
                        : @"{""PinnedTags"":[]}", settings.ToString(Formatting.None));
                }
            }
        }

        [Fact]
        public async Task The_settings_name_the_computers_server_with_its_shared_timeline_and_the_additional_one_with_protected_passwords_and_server_timelines_take_the_new_server_key()
        {
            using (var program = new TestProgram())
            {
                // Two server logins, a Tags timeline with TimelineId and SequenceId set, an
                // unnamed calendar timeline, and a tag source whose settings name ServerId 0.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert(@"INSERT INTO HttpAuthentication (ClientName, ClientSecret, Address) VALUES ('ann', 'secret', 'https://main'), ('bob', 'other', 'https://other');
                        INSERT INTO Timeline (Id, TimelineId, SequenceId, ObjectKey, Name) VALUES (1, 1, 1, 'Tags', 'Team tags'), (2, 2, 0, 'Calendar', NULL);
                        INSERT INTO TagSourceInstance VALUES (1, 2, '{""ServerId"":0}')");

                // The server map that the server timelines read, as the settings step fills it.
                var info = new MigrationInfo();
                // MigrateServers runs directly with a DPAPI protector to fill info's server map;
                // Item2 holds the new servers.
                var servers = ServerSettingsMigration.MigrateServers(new SourceDatabaseReader(Path.Combine(program.DataDir, "ManicTime.sdf"), null), new DpapiStringProtector(), info, CancellationToken.None);
                // Source server 0 is expected in the map, so 0:abc becomes one of the new servers'
                // ids followed by :abc.
                Assert.True(ServerTimelineHelper.MigrateTargetValues(new SourceTimeline(5, "Tags", "Shared", 0, null, "plugin", "0:abc", 0, null), out _, out var address, info));
                Assert.Contains(address, servers.Item2.Select(x => x.Id + ":abc"));

                Assert.Equal(0, await program.MigrateAsync());

                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                {
                    var settings = Documents(target, "DynamicSettings").Single()["Values"];
                    // UsedServerNames is expected to be a single object for the first login, and
                    // AdditionalServerNames to hold only the second.
                    var main = settings["UsedServerNames"];
                    var additional = settings["AdditionalServerNames"].Single();
                    Assert.Equal(new[] { "https://main ann None", "https://other bob None" }, new[] { main, additional }.Select(x => $"{x["Url"]} {x["Username"]} {x["ApproveTagsType"]}"));
                    // Passwords are stored protected rather than as given, and a new
                    // DpapiStringProtector is expected to unprotect both back to the source
                    // secrets.
                    Assert.NotEqual("secret", (string)main["Password"]);
                    Assert.Equal(new[] { "secret", "other" }, new[] { main, additional }.Select(x => new DpapiStringProtector().Unprotect((string)x["Password"])));
                    // The two servers get distinct new ids.
                    Assert.NotEqual((string)main["Id"], (string)additional["Id"]);
                    // The main server lists the Tags timeline, with Tags as both its schema name
                    // and its Home.
                    Assert.Equal(@"[{""SchemaName"":""Tags"",""Home"":""Tags""}]", main["Timelines"].ToString(Formatting.None));
                }
            }
        }

        [Fact]
        public async Task Recent_searches_on_migrated_timelines_keep_the_new_timeline_key_and_others_are_dropped()
        {
            using (var program = new TestProgram())
            {
                // One search is on migrated timeline 1 and the other on timeline 2, which the
                // source does not have.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert(@"INSERT INTO Timeline (Id, ObjectKey, Name) VALUES (1, 'Calendar', 'Work');
                        INSERT INTO ClientOptionValue (Identifier, Cache) VALUES ('RecentSearches', '{""Searches"":[{""ViewTimelineID"":1,""Value"":""kept""},{""ViewTimelineID"":2,""Value"":""gone""}]}')");

                Assert.Equal(0, await program.MigrateAsync());

                // The kept search has Value renamed SearchText, and its timeline id replaced by
                // the new timeline key, Calendar.
                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                    Assert.Equal(@"{""Searches"":[{""SearchText"":""kept"",""TimelineKey"":""Calendar""}]}", Documents(target, "RecentSearches").Single().ToString(Formatting.None));
            }
        }

        [Theory]
        [InlineData("{\"CompanyId\":\"c\",\"Rounding\":2}")]
        [InlineData(null)]
        public async Task QuickBooks_export_settings_reach_the_target_and_a_source_without_them_writes_none(string exportSettings)
        {
            using (var program = new TestProgram())
            {
                // A null parameter writes a NULL Cache.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert("INSERT INTO ClientOptionValue (Identifier, Cache) VALUES ('PluginQuickbooksOnlineExportSettings', @Cache)", new { Cache = exportSettings });

                Assert.Equal(0, await program.MigrateAsync());

                // The settings JSON is expected verbatim as the document's content, and a NULL
                // source writes no document at all.
                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                    Assert.Equal(exportSettings == null ? new string[0] : new[] { exportSettings },
                        Documents(target, "QuickBooksSettings").Select(x => x.ToString(Formatting.None)));
            }
        }

        [Fact]
        public async Task Tag_sources_and_their_tag_combinations_reach_the_target_under_the_new_ids_and_a_first_version_unassigned_source_takes_its_new_server()
        {
            using (var program = new TestProgram())
            {
                // One login, a CSV tag source, an unassigned source on server 0, another on server
                // 5, and cached tag data for sources 20 and then 10.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert(@"INSERT INTO HttpAuthentication (ClientName, Address) VALUES ('ann', 'https://main');
                        INSERT INTO TagSourceInstanceDocument (Document, TagSource, Id) VALUES
                          ('{""ServiceProviderId"":""Csv"",""Name"":""A"",""SerializedSettings"":""{\""File\"":\""a.csv\""}"",""Created"":""2020-01-01T00:00:00""}', 1, 10),
                          ('{""ServiceProviderId"":""VirtualUnassigned-v1"",""Name"":""B"",""SerializedSettings"":""{\""ServerId\"":0}""}', 1, 20),
                          ('{""ServiceProviderId"":""VirtualUnassigned-v1"",""Name"":""C"",""SerializedSettings"":""{\""ServerId\"":5}""}', 1, 30);
                        INSERT INTO TagSourceInstanceCacheDocument (Document, TagSource, Id) VALUES
                          ('{""TagSourceInstanceId"":20,""Timestamp"":""2020-01-04T00:00:00"",""CachedData"":""[{\""TagId\"":\""2\"",\""TagValue\"":\""z\""}]""}', 1, 1),
                          ('{""TagSourceInstanceId"":10,""Timestamp"":""2020-01-03T00:00:00"",""CachedData"":""[{\""TagId\"":\""1\"",\""TagValue\"":\""x, y\""}]""}', 1, 2)");

                Assert.Equal(0, await program.MigrateAsync());

                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                {
                    // The new id of the only server, which the unassigned source's ServerId is
                    // expected to take.
                    var server = (string)Documents(target, "DynamicSettings").Single()["Values"]["UsedServerNames"]["Id"];
                    // Source ids 10 and 20 become 1 and 2, and the source on server 5 is expected
                    // not to appear. The SerializedSettings string becomes a Settings object, and
                    // B, which lacks Created, gets DateTime's minimum.
                    Assert.Equal(new[] { "1 Csv A 2020-01-01T00:00:00 {\"File\":\"a.csv\"}", "2 VirtualUnassigned-v1 B 0001-01-01T00:00:00 {\"ServerId\":\"" + server + "\"}" },
                        Documents(target, "TagSourceInstanceDocument").Select(x => $"{x["Id"]} {x["Type"]} {x["Name"]} {x["Created"]:s} {x["Settings"].ToString(Formatting.None)}"));
                    // Cache entries follow their sources' new ids, 10 to 1 and 20 to 2, and are
                    // listed in Key order regardless of source order. CachedData becomes
                    // TagCombinations and Timestamp becomes Modified.
                    Assert.Equal(new[] { "1 [{\"TagId\":\"1\",\"TagValue\":\"x, y\"}] 2020-01-03T00:00:00", "2 [{\"TagId\":\"2\",\"TagValue\":\"z\"}] 2020-01-04T00:00:00" },
                        Documents(target, "TagCombinationListDto").Select(x => $"{x["Id"]} {x["TagCombinations"].ToString(Formatting.None)} {x["Modified"]:s}"));
                }
            }
        }

        [Fact]
        public async Task Timesheets_reach_the_target_with_placed_tags_rewritten_to_the_migrated_timelines_and_the_others_dropped()
        {
            using (var program = new TestProgram())
            {
                // The placed tags name timeline 1, which has an activity, timeline 2, which has
                // none, and an entry holding only a timeline id.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert(@"INSERT INTO Timeline (Id, ObjectKey, Name) VALUES (1, 'Application', 'Apps'), (2, 'Calendar', 'Work');
                        INSERT INTO TimeSheet VALUES ('{""NumberOfDays"":7,""Tagging"":{""ManuallyPlacedTags"":[""1,Code,0"",""2,Home,0"",""1""]}}'), ('{""Name"":""Plain""}')")
                        .Insert(Activity, new { Id = 1, TimelineId = 1 });

                Assert.Equal(0, await program.MigrateAsync());

                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                {
                    // Only the application timeline has activities, so only it has a change log.
                    var changeLog = (string)Documents(target, "ChangeLogDto").Single()["Id"];
                    // Only 1,Code,0 survives: its timeline id becomes the change log key and its
                    // last field becomes the timeline key, Application. The plain timesheet has no
                    // NumberOfDays or placed tags, so it gives 0 and an empty list.
                    Assert.Equal(new[] { $"7 {changeLog},Code,Application", "0 " },
                        Documents(target, "Timesheet").Select(x => $"{x["NumberOfDays"]} {x["ManualEntries"]}"));
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task The_last_stopwatch_tag_timer_durations_and_pomodoro_tags_reach_the_target_when_the_source_has_them(bool present)
        {
            using (var program = new TestProgram())
            {
                // Setting rows for the stopwatch and the timer, and an option row for the pomodoro
                // tags, are written only when present is true.
                using (var source = Source(program, "ManicTime.sdf"))
                    if (present)
                        source.Insert(@"INSERT INTO Setting VALUES ('last_stopWatch', '{""LastTags"":[""a""],""LastNotes"":""n""}'),
                              ('last_timer', '{""LastTimerDurationList"":[{""Key"":""k"",""Value"":""00:25:00""}]}');
                            INSERT INTO ClientOptionValue VALUES ('PomodoroLastUsed', '{""LastWorkTags"":[""w""],""LastWorkNotes"":""wn"",""LastBreakTags"":[""b""],""LastBreakNotes"":""bn""}')");

                Assert.Equal(0, await program.MigrateAsync());

                // LastTags and LastNotes become Tags and Notes, the timer list becomes
                // DurationList, and the work and break pairs are grouped. LastActiveTagController
                // is expected to have no document in either case, so three strings are expected
                // when the data is present.
                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                    Assert.Equal(present ? new[]
                        {
                            @"{""Tags"":[""a""],""Notes"":""n""}",
                            @"{""DurationList"":[{""Key"":""k"",""Value"":""00:25:00""}]}",
                            @"{""WorkTag"":{""Tags"":[""w""],""Notes"":""wn""},""BreakTag"":{""Tags"":[""b""],""Notes"":""bn""}}",
                        } : new string[0],
                        new[] { "LastStopwatchTag", "LastTimerDurations", "LastPomodoroTag", "LastActiveTagController" }
                            .SelectMany(x => target.Query<string>("select Data from Document where Name = @x", new { x })));
            }
        }

        [Fact]
        public async Task A_statistics_group_becomes_one_document_holding_its_statistics_with_their_group_and_folder_keys()
        {
            using (var program = new TestProgram())
            {
                // Statistic one links group code and folder fun; statistic two links group mail
                // and then group code.
                using (var source = Source(program, "ManicTime.sdf"))
                    source.Insert(@"INSERT INTO Folder (Id, ObjectKey, Name) VALUES (10, 'work', 'Work'), (11, 'fun', 'Fun');
                        INSERT INTO [Group] (Id, ObjectKey, Name, FolderId) VALUES (100, 'code', 'Code', 10), (101, 'mail', 'Mail', 10);
                        INSERT INTO StatisticsGroup (Id, Name) VALUES (7, 'Mine');
                        INSERT INTO Statistics (Id, ObjectKey, StatisticsGroupId) VALUES (70, 'one', 7), (71, 'two', 7);
                        INSERT INTO GroupStatisticsGroup VALUES (1, 70, 100, NULL), (2, 70, NULL, 11), (3, 71, 101, NULL), (4, 71, 100, NULL)");

                Assert.Equal(0, await program.MigrateAsync());

                using (var target = Open(Path.Combine(program.DataDir, "ManicTimeCore.db")))
                {
                    // The statistics group is found among all documents by its StatisticsGroupId
                    // property, whatever its document name.
                    var group = target.Query<string>("select Data from Document").Select(JObject.Parse).Single(x => x["StatisticsGroupId"] != null);
                    Assert.Equal("Mine", group["Name"]);
                    // GroupKeys are objects holding a Key, while FolderKeys are plain keys. Link
                    // rows keep their order, so mail comes before code, and a statistic without
                    // folders ends in a space.
                    Assert.Equal(new[] { "one code fun", "two mail code " }, group["Statistics"].Select(x =>
                        $"{x["Key"]} {string.Join(" ", x["GroupKeys"].Select(k => k["Key"]))} {string.Join(" ", x["FolderKeys"])}"));
                }
            }
        }

        private static SourceDatabase Source(TestProgram program, string name)
        {
            // Creates the source file under the data directory, where a run without arguments is
            // expected to find it.
            return new SourceDatabase(Path.Combine(program.DataDir, name));
        }

        private static SqliteConnection Open(string path)
        {
            // FailIfMissing makes opening a missing target throw instead of creating an empty
            // database, so a missing target fails the test at once.
            var connection = new SqliteConnection($"Data Source={path};FailIfMissing=True");
            connection.Open();
            return connection;
        }

        private static JObject[] Documents(SqliteConnection target, string name)
        {
            // Documents of every name share one table and are told apart by Name; ordering by Key
            // makes the expected arrays follow Key order.
            return target.Query<string>("select Data from Document where Name = @Name order by Key", new { Name = name }).Select(JObject.Parse).ToArray();
        }

        /// <summary>
        /// The changes of the change log, from its content rows in the order of its sequence.
        /// </summary>
        private static JToken[] Changes(SqliteConnection target, string changeLogKey)
        {
            // Each content row is joined to its change row through ContentId and holds a JSON
            // array, so a chunk row expands to all of its changes. Content is cast to text so it
            // can be parsed.
            return target.Query<string>($"select cast(Content as text) from {EntityNameHelper.GetContentTableName(changeLogKey)} join {EntityNameHelper.GetChangeTableName(changeLogKey)} on ContentId = Id order by Sequence")
                .SelectMany(JArray.Parse).ToArray();
        }
    }
}
