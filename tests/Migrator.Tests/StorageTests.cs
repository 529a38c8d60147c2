/*
 * Tests the target storage that migration writes. The first test runs a whole migration from an
 * empty, schema-only source. The others build the program's container through StartStorageAsync,
 * so the storage startup services create the SQLite database; they then save documents, use
 * transactions and create timeline tables through the resolved services. Results are checked
 * either through SqlDocumentDatabase or by opening the target file, at the path TargetPath gives,
 * with a separate Mono.Data.Sqlite connection. Each test uses its own TestProgram folders.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.AppSettings;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timesheets;
using Xunit;

namespace Migrator.Tests
{
    public class StorageTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public async Task Migrate_creates_the_target_database_with_its_tables_in_the_temp_folder()
        {
            using (var program = new TestProgram())
            {
                // An unencrypted source with only its schema is enough for migrate to return 0.
                new SourceDatabase(Path.Combine(program.DataDir, "ManicTime.sdf")).Dispose();

                Assert.Equal(0, await program.MigrateAsync());

                // Exactly these three tables, listed by name, must exist in the new file.
                using (var connection = Open(TargetPath(program)))
                    Assert.Equal(new[] { "Document", "MTSequence", "StreamChangeLog" },
                        connection.Query<string>("select name from sqlite_master where type = 'table' order by name"));
            }
        }

        [Fact]
        public async Task Each_store_saves_documents_that_read_back_the_same_each_with_its_own_key()
        {
            using (var program = new TestProgram())
            {
                var storage = await StartStorageAsync(program);
                var documents = storage.Resolve<SqlDocumentDatabase>();

                var settings = storage.Resolve<SettingsDatabase>();
                // Each store saves two documents of its own type. Because SavesTwo reads all
                // documents of T, earlier saves of other types in the same table must not show up.
                await SavesTwo(documents, x => settings.SaveAsync(x, None), new DynamicSettings().Set("A", "1"), new DynamicSettings().Set("B", new[] { 2 }));
                var timesheets = storage.Resolve<TimesheetDatabase>();
                // DateRangeType -1 must survive the round trip unchanged.
                await SavesTwo(documents, x => timesheets.SaveAsync(x, None), new Timesheet { ManualEntries = "a" }, new Timesheet { DateRangeType = -1 });
                var quickBooks = storage.Resolve<QuickBooksSettingsDatabase>();
                // Two equal default settings still come back as two documents.
                await SavesTwo(documents, x => quickBooks.SaveAsync(x, None), new QuickBooksSettings(), new QuickBooksSettings());

                var tagSources = storage.Resolve<TagSourceInstanceDatabase>();
                var instances = await SavesTwo(documents, x => tagSources.SaveAsync(x, None),
                    new TagSourceInstanceDocument { Name = "a", Settings = JsonConvert.DeserializeObject<ExpandoObject>("{\"Url\":\"u\",\"Count\":3}") },
                    new TagSourceInstanceDocument { Name = "b", Created = DateTime.UtcNow });
                // Tag source instances are numbered 1 and 2 in save order.
                Assert.Equal(new[] { 1, 2 }, instances.Select(x => x.Id));

                var tagCombinations = storage.Resolve<TagCombinationListDatabase>();
                var lists = await SavesTwo(documents, x => tagCombinations.SaveAsync(x, None), TagCombinations(7), TagCombinations(9));
                // Tag combination lists keep the ids set through SetId instead of getting new
                // ones.
                Assert.Equal(new[] { 7, 9 }, lists.Select(x => x.Id));

                var statistics = storage.Resolve<StatisticsDatabase>();
                var groups = await SavesTwo(documents, x => statistics.SaveAsync(x, None), Group("a"), Group("b"));
                // Statistics groups get StatisticsGroupId 1 and 2 and a timestamp on save.
                Assert.Equal(new[] { 1, 2 }, groups.Select(x => x.StatisticsGroupId));
                Assert.All(groups, x => Assert.NotNull(x.Timestamp));

                var activeTag = storage.Resolve<LastActiveTagDatabase>();
                // The last-active-tag updates return no value, so Saving wraps each one to hand
                // back the object it saved.
                await SavesTwo(documents, Saving<LastActiveTagController>(activeTag.UpdateLastActiveTagControllerAsync), new LastActiveTagController("a"), new LastActiveTagController("b"));
                // A list with one 25-minute entry and a null list cover both shapes.
                await SavesTwo(documents, Saving<LastTimerDurations>(activeTag.UpdateLastTimerDurationsAsync),
                    new LastTimerDurations(new[] { new LastDurationKeyValuePair("a", TimeSpan.FromMinutes(25)) }.ToList()), new LastTimerDurations(null));
                await SavesTwo(documents, Saving<LastPomodoroTag>(activeTag.UpdateLastPomodoroTagAsync),
                    new LastPomodoroTag(new TagNoteCombination(new[] { "w" }, "n"), null), new LastPomodoroTag(null, null));
                await SavesTwo(documents, Saving<LastStopwatchTag>(activeTag.UpdateLastStopwatchTagAsync), new LastStopwatchTag(new[] { "s" }, null), new LastStopwatchTag(null, "n"));

                var recentSearches = storage.Resolve<RecentSearchesDatabase>();
                await SavesTwo(documents, Saving<RecentSearches>(recentSearches.SaveAsync),
                    new RecentSearches(new[] { new RecentSearch("text", "key") }), new RecentSearches(new RecentSearch[0]));
            }
        }

        [Fact]
        public async Task Writes_without_a_transaction_join_the_open_one_and_queries_read_the_normalised_partition()
        {
            using (var program = new TestProgram())
            {
                var storage = await StartStorageAsync(program);
                var documents = storage.Resolve<SqlDocumentDatabase>();
                var statistics = storage.Resolve<StatisticsDatabase>();

                // The transaction comes from the database built out of the container's connection
                // string, not through the document store.
                using (var transaction = await OpenDatabase(storage, program).BeginTransaction(None))
                {
                    var work = await documents.CreateAsync(transaction, Group(" Work "), None);
                    // Saved with no transaction while one is open. Per the test name it joins that
                    // transaction, and the committed file later holds both groups.
                    await statistics.SaveAsync(Group("Home"), None);
                    // Partition keys are normalised. After this rename to " WORK" the stored
                    // GroupKey is "work", and "Home" is stored as "home", as the final query
                    // shows.
                    await documents.UpdateAsync(transaction, work.Update(" WORK", 2, 0, null, null, work.Statistics), None);

                    // The query partition "work " normalises to the same key, so the renamed group
                    // is found while its Name keeps the spaces and capitals.
                    var read = await documents.GetAsync<StatisticsGroupDto>(transaction, DocumentQuery.All.ForPartitions("work "), None);
                    Assert.Equal(new[] { " WORK" }, read.Select(x => x.Name));
                    transaction.Commit();
                }

                // Read after commit and dispose, through an independent connection to the file.
                using (var connection = Open(TargetPath(program)))
                    Assert.Equal(new[] { "home", "work" }, connection.Query<string>("select GroupKey from Document order by GroupKey"));
            }
        }

        [Fact]
        public async Task A_change_log_gets_its_change_and_content_tables_for_the_rows_of_its_changes()
        {
            using (var program = new TestProgram())
            {
                var storage = await StartStorageAsync(program);
                var timelines = storage.Resolve<ISqlTimelineDatabaseProvider>();
                var key = Guid.NewGuid().ToString();

                using (var transaction = await OpenDatabase(storage, program).BeginTransaction(None))
                {
                    // Creates the change and content tables named after the new key, which the
                    // following inserts fill.
                    await timelines.CreateTimelineTablesAsync(transaction, key, None);
                    // Content row Id 1 holds the bytes {1, 2}.
                    await transaction.CreateDbRowsAsync(timelines.CreateTimelineContentTable(key), new[] { DbRow.Create(1, new byte[] { 1, 2 }) }, None);
                    // Adds a change with Sequence 40 pointing at content 1; the returned count is
                    // the number of rows inserted.
                    var count = await transaction.ExecuteAsync($@"insert into {EntityNameHelper.GetChangeTableName(key)} (Sequence, ContentId) values (@Sequence, @ContentId);",
                        new[] { DbQueryParameter.Create("Sequence", 40), DbQueryParameter.Create("ContentId", 1) }, None);
                    Assert.Equal(1, count);
                    transaction.Commit();
                }

                using (var connection = Open(TargetPath(program)))
                    Assert.Equal(new byte[] { 1, 2 }, connection.QuerySingle<byte[]>(
                        $"select Content from {EntityNameHelper.GetContentTableName(key)} join {EntityNameHelper.GetChangeTableName(key)} on ContentId = Id where Sequence = 40"));
            }
        }

        /// <summary>
        /// Saves both documents through the store and checks that the document database gives them
        /// back as saved, in key order.
        /// </summary>
        private static async Task<T[]> SavesTwo<T>(SqlDocumentDatabase documents, Func<T, Task<T>> save, T first, T second)
        {
            // The saves are awaited one after the other, so the first gets its key before the
            // second.
            var saved = new[] { await save(first), await save(second) };
            // All documents of type T are read with no transaction passed.
            var read = await documents.GetAsync<T>(null, DocumentQuery.All, None);
            // Compared as JSON so that types without value equality can be checked; the order must
            // match too.
            Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(read));
            return saved;
        }

        private static Func<T, Task<T>> Saving<T>(Func<T, CancellationToken, Task> save)
        {
            // Returns the same instance, since the wrapped update gives nothing back.
            return async x =>
            {
                await save(x, None);
                return x;
            };
        }

        private static StatisticsGroupDto Group(string name)
        {
            // Groups differ only by name, and each carries one top statistic.
            return new StatisticsGroupDto(name, 1, 0, null, null, new[] { StatisticsDto.CreateTopStatisticsDto("top", 3, "Tag", "Top", 5, 1, "f") });
        }

        private static TagCombinationListDto TagCombinations(int id)
        {
            var list = new TagCombinationListDto();
            list.SetId(id);
            list.AssignTagCombinations(new[] { new TagCombinationDto { TagId = "t" + id, TagValue = "v" } });
            // The day of the month is the id, so id 7 gives 7 January 2020 UTC.
            list.SetModified(new DateTime(2020, 1, id, 0, 0, 0, DateTimeKind.Utc));
            return list;
        }

        /// <summary>
        /// The program's container with the settings that MigrateConfigurationStartupService writes,
        /// after the storage services have started.
        /// </summary>
        private static async Task<IServiceLocator> StartStorageAsync(TestProgram program)
        {
            var settings = new DynamicSettings()
                .Set(AppSettingKey.DataDirectory, program.DataDir)
                .Set(AppSettingKey.DatabaseDirectory, program.TempDir)
                .Set(AppSettingKey.LocalDataConnectionString, new SqliteConnectionStringFactory().Create(TargetPath(program), "", true))
                .Set("DatabaseInitializationDatabaseCreationDirectory", "");
            // Only the storage configuration and database initialization services are registered,
            // in that order.
            var registry = new StartupServiceRegistry().Add<StorageConfigurationService>().Add<DatabaseInitializationService>();
            var storage = new ApplicationConfigurator()
                .WithInstance(new MigratorSettingsSource(settings), typeof(MemorySettingsSource), typeof(IDynamicSettingsSourceUpdater))
                .WithInstance(registry, typeof(IStartupServiceRegistry))
                .Configure();
            // Startup must report Continue before any store is resolved from the container.
            Assert.Equal(StartupServiceStartResult.Continue, await storage.Resolve<StartupServiceController>().Start(None));
            return storage;
        }

        private static Shared.Storage.Databases.Sql.ISqlDatabase OpenDatabase(IServiceLocator storage, TestProgram program)
        {
            // The connection string is read back from the container's settings snapshot, so the
            // test uses what startup left there.
            var connectionString = storage.Resolve<GlobalAppSettings>().CreateSnapshot().Settings[AppSettingKey.LocalDataConnectionString] as string;
            return storage.Resolve<SqliteSqlDatabaseProvider>().CreateContextDatabase(SqliteSqlDatabaseProvider.ParseInfo(connectionString, program.TempDir), null);
        }

        private static string TargetPath(TestProgram program)
        {
            // The database file sits inside a folder of the same name in the temp directory.
            return Path.Combine(program.TempDir, "ManicTimeCore.db", "ManicTimeCore.db");
        }

        private static SqliteConnection Open(string path)
        {
            // FailIfMissing makes opening fail if the target file was never created, instead of
            // making an empty one.
            var connection = new SqliteConnection($"Data Source={path};FailIfMissing=True");
            connection.Open();
            return connection;
        }
    }
}
