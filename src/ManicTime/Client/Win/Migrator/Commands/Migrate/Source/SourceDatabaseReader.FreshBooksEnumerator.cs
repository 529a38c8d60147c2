/*
 * Turns the owner's FreshBooks daily-entry query into one object that is both the sequence and its
 * cursor. An object created in state -2 serves as the enumerable. GetEnumerator hands back that
 * same object or a fresh one in state 0, and copies CancelSignal into it. Nothing is read until
 * the first MoveNext, which asks owner for the rows with that token and then passes them on one at
 * a time. When the rows run out, Dispose releases them and then any connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Lazy reader for the FreshBooks daily entries, read through
        /// GetFreshBooksDailyTimeEntryPerProject.
        /// </summary>
        internal sealed partial class FreshBooksDailyEntryEnumerator : IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>, IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>
        {
            public SourceDatabaseReader owner;
            /// <summary>
            /// Must be set before GetEnumerator, which copies it into cancelToken; a later change
            /// does not reach an enumerator already handed out.
            /// </summary>
            public CancellationToken CancelSignal;
            private CancellationToken cancelToken;
            private SqlCeConnection connection;
            private IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument> rows;
            private SourceFreshBooksDailyTimeEntryPerProjectDocument current;
            /// <summary>
            /// -2 unused enumerable, 0 ready to start, -4 rows opened, 1 on a row, -3 rows
            /// released, -1 finished.
            /// </summary>
            private int state;
            private readonly int initialThreadId;

            public FreshBooksDailyEntryEnumerator(int initialState)
            {
                state = initialState;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            public bool MoveNext()
            {
                if (state == 0)
                {
                    rows = owner.GetFreshBooksDailyTimeEntryPerProject(cancelToken).GetEnumerator();
                    state = -4;
                }
                // Any other state, including -2 and -1, falls through to Dispose and returns
                // false, so calls after the end keep returning false.
                if ((state == -4 || state == 1) && rows.MoveNext())
                {
                    current = rows.Current;
                    state = 1;
                    return true;
                }
                Dispose();
                return false;
            }

            public void Dispose()
            {
                // The two checks run in order, so one call from -4 or 1 releases the rows, moves
                // to -3, then releases the connection and ends at -1.
                if (state == -4 || state == 1)
                    DisposeRows();
                if (state == -3)
                    DisposeConnection();
            }

            private void DisposeConnection()
            {
                state = -1;
                if (connection != null)
                    connection.Dispose();
            }

            private void DisposeRows()
            {
                state = -3;
                if (rows != null)
                    rows.Dispose();
            }

            SourceFreshBooksDailyTimeEntryPerProjectDocument IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>.Current
            {
                get { return current; }
            }

            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                get { return current; }
            }

            IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument> IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>.GetEnumerator()
            {
                FreshBooksDailyEntryEnumerator enumerator;
                // Only the untouched object on its creating thread is reused; any other call gets
                // a separate enumerator sharing owner, so two enumerations never share one cursor.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new FreshBooksDailyEntryEnumerator(0);
                    enumerator.owner = owner;
                }
                enumerator.cancelToken = CancelSignal;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>)this).GetEnumerator();
        }
    }
}
