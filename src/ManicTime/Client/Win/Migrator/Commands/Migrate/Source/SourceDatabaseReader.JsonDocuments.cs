/*
 * Streams migration source records stored as JSON text in SQL Server CE tables. Each of the three
 * iterator methods opens an operation scope named after a database file, opens a connection via
 * OpenConnection, selects every row of one table and deserializes the first column with the shared
 * settings from JsonSettingsProvider. Results are yielded lazily, so the scope and connection last
 * as long as the caller's enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeSheet> GetTimeSheets(CancellationToken cancellationToken)
        {
            // As this is an iterator, this check runs on the first MoveNext rather than at the
            // call; the token then goes to OpenConnection and is not rechecked per row.
            cancellationToken.ThrowIfCancellationRequested();
            // Scope and connection are disposed only when enumeration ends or the enumerator is
            // disposed, so callers should finish or dispose it.
            using (OperationScope.Begin("TimeSheetDatabase.db", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                string selectSql = "SELECT * FROM TimeSheet";
                foreach (object[] row in connection.ExecuteQuery(selectSql))
                {
                    // Only column 0 is read; it holds the whole time sheet as JSON.
                    var newTimeSheet = JsonConvert.DeserializeObject<SourceTimeSheet>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
                    yield return newTimeSheet;
                }

            }
        }

        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (OperationScope.Begin("TagShortcutDatabase.db", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                string selectSql = "SELECT * FROM TagShortcut";
                foreach (object[] row in connection.ExecuteQuery(selectSql))
                {
                    var shortcut = JsonConvert.DeserializeObject<SourceTagShortcut>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
                    yield return shortcut;
                }

            }
        }

        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstances(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (OperationScope.Begin("TagSourceDatabase.db", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                string selectSql = "SELECT * FROM TagSourceInstance";
                foreach (object[] row in connection.ExecuteQuery(selectSql))
                {
                    SourceTagSourceInstanceDocument document = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
                    // The level comes from column 4, outside the JSON, and is set before the
                    // document is yielded.
                    document.SetLevelString(Convert.ToString(row[4]));
                    yield return document;
                }

            }
        }
    }
}
