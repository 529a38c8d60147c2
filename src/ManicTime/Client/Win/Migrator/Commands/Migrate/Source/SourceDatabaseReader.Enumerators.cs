/*
 * Lazy, single-pass readers that stream data from the source SQL Server Compact database. Each one
 * is both the sequence and its own cursor, driven by an integer state field. A caller sets the
 * public Reader and parameter fields. GetEnumerator then copies the parameters into working
 * fields, and the first MoveNext does the setup. Two classes open a connection through
 * Reader.OpenConnection, begin an OperationScope and run queries, while the other two forward to
 * the reader's GetGroups or GetGroupStatistics. As resources are released the state drops to
 * negative values, so Dispose frees only what was acquired and a finished or disposed cursor
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Yields the rows of a query built from activityId as SourceActivity values. State codes:
        /// -2 is an unstarted sequence, 0 is ready to set up, -1 is setting up or done, -3 means
        /// the connection is open, -4 means the scope has also begun, -5 means the rows are open,
        /// and 1 means a value has been yielded.
        /// </summary>
        internal sealed class ActivityEnumerator : System.Collections.Generic.IEnumerable<SourceActivity>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceActivity>, System.IDisposable, System.Collections.IEnumerator
        {
            /// <summary>
            /// Returns the value built by the most recent successful MoveNext.
            /// </summary>
            SourceActivity System.Collections.Generic.IEnumerator<SourceActivity>.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            object System.Collections.IEnumerator.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            /// <summary>
            /// Parameter fields set by the creator. GetEnumerator copies Token and ActivityId into
            /// cancelToken and activityId, so each pass works on its own copies.
            /// </summary>
            public System.Threading.CancellationToken Token;
            public int ActivityId;
            /// <summary>
            /// Scope begun just before the query runs. It is disposed and cleared as soon as the
            /// first row arrives, so it covers only executing the query and fetching that row.
            /// </summary>
            private System.IDisposable openedResource;
            private System.Collections.Generic.IEnumerator<object[]> rows;
            public SourceDatabaseReader Reader;
            private System.Data.SqlServerCe.SqlCeConnection connection;
            private int state;
            private SourceActivity current;
            /// <summary>
            /// Thread that built this object; GetEnumerator hands out this same instance only on
            /// that thread.
            /// </summary>
            private int ownerThreadId;
            private System.Threading.CancellationToken cancelToken;
            private int activityId;

            [DebuggerHidden]
            public ActivityEnumerator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void System.IDisposable.Dispose()
            {
                // Reads the state once, because each helper below overwrites it. Only states -3,
                // -4, -5 and 1 hold resources: -5 and 1 own rows, scope and connection, -4 owns
                // scope and connection, and -3 owns only the connection. The nested finally blocks
                // release them in reverse order of acquisition and still reach the connection if
                // an earlier dispose throws. Example: at state 1 it runs DisposeRows,
                // DisposeOpenedResource, DisposeConnection and leaves state -1.
                int previousState = this.state;
                if (previousState != -3 && previousState != -4 && previousState != -5 && previousState != 1)
                    return;
                try
                {
                    if (previousState != -4 && previousState != -5 && previousState != 1)
                        return;
                    try
                    {
                        if (previousState == -5 || previousState == 1)
                            this.DisposeRows();
                    }
                    finally
                    {
                        this.DisposeOpenedResource();
                    }
                }
                finally
                {
                    this.DisposeConnection();
                }
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                // Stays false until a path returns normally. If anything throws (cancellation,
                // connection or query failure), the finally block disposes whatever the current
                // state says is held.
                bool finished = false;
                try
                {
                    switch (this.state)
                    {
                        case 0:
                            // The state is -1 while opening, so a failed OpenConnection leaves
                            // Dispose nothing to release.
                            this.state = -1;
                            this.connection = this.Reader.OpenConnection(this.cancelToken);
                            // The connection is now owned, so any throw from here disposes it.
                            this.state = -3;
                            this.cancelToken.ThrowIfCancellationRequested();
                            // The query text is a fixed prefix joined to a formatted clause that
                            // carries activityId.
                            string commandText = string.Concat(StringTable.Get(16972), string.Format(StringTable.Get(17348), this.activityId));
                            this.openedResource = OperationScope.Begin(StringTable.Get(17070), null);
                            this.state = -4;
                            this.rows = this.connection.ExecuteQuery(commandText).GetEnumerator();
                            this.state = -5;
                            break;
                        // Resuming after a yielded row: -5 marks the rows as live again before the
                        // next read.
                        case 1:
                            this.state = -5;
                            break;
                        // Any other state returns false and releases nothing; this covers -2
                        // before GetEnumerator and -1 after completion or Dispose.
                        default:
                            finished = true;
                            return false;
                    }
                    if (this.rows.MoveNext())
                    {
                        object[] row = this.rows.Current;
                        // The scope ends on the first row read; later rows find the field already
                        // null.
                        System.IDisposable resource = this.openedResource;
                        if (resource != null)
                            resource.Dispose();
                        this.openedResource = null;
                        // Cancellation is checked for every row, after the scope is released and
                        // before the row is converted.
                        this.cancelToken.ThrowIfCancellationRequested();
                        // Columns 0 to 2 are read directly and the rest through IntConstants
                        // indices. row[2] and the next column become nullable ints via
                        // ToInt32OrNull. Each of the two DateTimeOffset values is built by
                        // DateTimeHelper from a pair of date columns.
                        this.current = new SourceActivity(
                            Convert.ToInt32(row[0]),
                            Convert.ToString(row[1], null),
                            row[2].ToInt32OrNull(),
                            row[IntConstants.Get(6)].ToInt32OrNull(),
                            DateTimeHelper.CreateDateTimeOffset(Convert.ToDateTime(row[IntConstants.Get(15)]), Convert.ToDateTime(row[IntConstants.Get(14)])),
                            DateTimeHelper.CreateDateTimeOffset(Convert.ToDateTime(row[6]), Convert.ToDateTime(row[7])),
                            Convert.ToString(row[IntConstants.Get(34)], null));
                        // State 1 tells Dispose that the rows are live and tells the next MoveNext
                        // to resume.
                        this.state = 1;
                        finished = true;
                        return true;
                    }
                    // Exhausted: releases rows, scope and connection in reverse order and nulls
                    // each field. DisposeConnection leaves state -1, so later calls reach the
                    // default case.
                    this.DisposeRows();
                    this.rows = null;
                    this.DisposeOpenedResource();
                    this.openedResource = null;
                    this.DisposeConnection();
                    this.connection = null;
                    finished = true;
                    return false;
                }
                finally
                {
                    if (!finished)
                        ((System.IDisposable)this).Dispose();
                }
            }

            /// <summary>
            /// Each helper lowers the state to the level below the resource it frees, so a repeated
            /// Dispose does not free it twice.
            /// </summary>
            private void DisposeRows()
            {
                this.state = -4;
                System.Collections.Generic.IEnumerator<object[]> rows = this.rows;
                if (rows == null)
                    return;
                rows.Dispose();
            }

            private void DisposeOpenedResource()
            {
                this.state = -3;
                System.IDisposable openedResource = this.openedResource;
                if (openedResource == null)
                    return;
                openedResource.Dispose();
            }

            private void DisposeConnection()
            {
                this.state = -1;
                SqlCeConnection connection = this.connection;
                if (connection == null)
                    return;
                connection.Dispose();
            }

            /// <summary>
            /// Restarting is not supported; a new pass needs a new GetEnumerator call.
            /// </summary>
            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset() =>
                throw new System.NotSupportedException();

            [DebuggerHidden]
            System.Collections.Generic.IEnumerator<SourceActivity> System.Collections.Generic.IEnumerable<SourceActivity>.GetEnumerator()
            {
                SourceDatabaseReader.ActivityEnumerator enumerator;
                // The object serves as its own first enumerator only while it is at -2 on the
                // creating thread. A second pass or another thread gets a fresh instance at state
                // 0 with the same Reader, so passes share no state.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    enumerator = this;
                }
                else
                    enumerator = new SourceDatabaseReader.ActivityEnumerator(0)
                    {
                        Reader = this.Reader
                    };
                // Copies the parameters into the working fields at the start of each pass.
                enumerator.activityId = this.ActivityId;
                enumerator.cancelToken = this.Token;
                return enumerator;
            }

            [DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                ((IEnumerable<SourceActivity>)this).GetEnumerator();
        }

        /// <summary>
        /// Yields a SourceGroupList for each row of a query over groupIds, each paired with a
        /// sorted id array taken from an earlier lookup query. Setup order differs from
        /// ActivityEnumerator: -3 means the scope has begun, -4 means the connection is open too,
        /// -5 means the rows are open, and 1 means a value was yielded.
        /// </summary>
        internal sealed class GroupListEnumerator : System.Collections.Generic.IEnumerable<SourceGroupList>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceGroupList>, System.IDisposable, System.Collections.IEnumerator
        {
            SourceGroupList System.Collections.Generic.IEnumerator<SourceGroupList>.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            object System.Collections.IEnumerator.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            public System.Threading.CancellationToken Token;
            /// <summary>
            /// Ids written into both queries by string.Join; GetEnumerator copies them to groupIds.
            /// </summary>
            public int[] GroupIds;
            /// <summary>
            /// Scope begun before the connection and kept for the whole pass, until exhaustion or
            /// Dispose.
            /// </summary>
            private System.IDisposable openedResource;
            private System.Data.SqlServerCe.SqlCeConnection connection;
            /// <summary>
            /// Built in full during setup. It maps a first-column id to the sorted second-column
            /// ids of the lookup rows that share it.
            /// </summary>
            private System.Collections.Generic.Dictionary<int, int[]> groupLookup;
            private System.Collections.Generic.IEnumerator<object[]> rows;
            public SourceDatabaseReader Reader;
            private int state;
            private SourceGroupList current;
            private int ownerThreadId;
            private System.Threading.CancellationToken cancelToken;
            private int[] groupIds;

            [DebuggerHidden]
            public GroupListEnumerator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void System.IDisposable.Dispose()
            {
                // Mirrors setup order. States -5 and 1 release rows, then the connection, then the
                // scope; -4 releases the connection and the scope; -3 releases only the scope. The
                // outer finally ends the scope even if an inner dispose throws.
                int previousState = this.state;
                if (previousState != -3 && previousState != -4 && previousState != -5 && previousState != 1)
                    return;
                try
                {
                    if (previousState != -4 && previousState != -5 && previousState != 1)
                        return;
                    try
                    {
                        if (previousState == -5 || previousState == 1)
                            this.DisposeRows();
                    }
                    finally
                    {
                        this.DisposeConnection();
                    }
                }
                finally
                {
                    this.DisposeOpenedResource();
                }
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                // Same failure rule as in ActivityEnumerator: a throw before a normal return
                // disposes according to the state.
                bool finished = false;
                try
                {
                    switch (this.state)
                    {
                        case 0:
                            // The scope starts while the state is still -1, so a failed Begin
                            // leaves nothing to release.
                            this.state = -1;
                            this.openedResource = OperationScope.Begin(StringTable.Get(17770), null);
                            this.state = -3;
                            this.connection = this.Reader.OpenConnection(this.cancelToken);
                            this.state = -4;
                            this.cancelToken.ThrowIfCancellationRequested();
                            // Lookup query: a prefix, the ids joined by a separator, and a closing
                            // suffix. The second query reuses the same id list and suffix.
                            string commandText1 = string.Concat(StringTable.Get(17665), string.Join<int>(StringTable.Get(21493), this.groupIds), StringTable.Get(17567));
                            IEnumerable<object[]> lookupRows = this.connection.ExecuteQuery(commandText1);
                            // Each lookup row becomes three ints, and only First and Second feed
                            // the dictionary below.
                            IEnumerable<Trio<int, int, int>> triples = Enumerable.Select(lookupRows, row => new Trio<int, int, int>(Convert.ToInt32(row[0]), Convert.ToInt32(row[1]), Convert.ToInt32(row[2])));
                            // Grouping by First makes every key unique, so ToDictionary cannot
                            // meet a duplicate. Example: rows (5,9,x), (5,2,x) and (7,4,x) give
                            // {5: [2, 9], 7: [4]}.
                            IEnumerable<IGrouping<int, Trio<int, int, int>>> groups = Enumerable.GroupBy(triples, triple => triple.First);
                            // ToDictionary reads the whole lookup query now, before the second
                            // query opens its rows on the same connection.
                            this.groupLookup = Enumerable.ToDictionary(
                                groups,
                                group => group.Key,
                                group => group.Select(triple => triple.Second).OrderBy(id => id).ToArray());
                            // Cancellation is checked between the two queries.
                            this.cancelToken.ThrowIfCancellationRequested();
                            string commandText2 = string.Concat(StringTable.Get(17149), string.Join<int>(StringTable.Get(21493), this.groupIds), StringTable.Get(17567));
                            this.rows = this.connection.ExecuteQuery(commandText2).GetEnumerator();
                            this.state = -5;
                            break;
                        case 1:
                            this.state = -5;
                            break;
                        default:
                            finished = true;
                            return false;
                    }
                    if (this.rows.MoveNext())
                    {
                        object[] row = this.rows.Current;
                        // Cancellation is checked for every row before it is converted.
                        this.cancelToken.ThrowIfCancellationRequested();
                        // row[0] is both the list id and the lookup key. An id with no lookup rows
                        // gets whatever GetValueOrDefault returns for a missing key.
                        this.current = new SourceGroupList(Convert.ToInt32(row[0]), Convert.ToBoolean(row[1]), row[2].ToInt32OrNull(), this.groupLookup.GetValueOrDefault(Convert.ToInt32(row[0])));
                        this.state = 1;
                        finished = true;
                        return true;
                    }
                    // Exhausted: releases rows, drops the lookup, then frees the connection and
                    // the scope, the reverse of setup. DisposeOpenedResource leaves the end state
                    // -1.
                    this.DisposeRows();
                    this.rows = null;
                    this.groupLookup = null;
                    this.DisposeConnection();
                    this.connection = null;
                    this.DisposeOpenedResource();
                    this.openedResource = null;
                    finished = true;
                    return false;
                }
                finally
                {
                    if (!finished)
                        ((System.IDisposable)this).Dispose();
                }
            }

            /// <summary>
            /// Frees the first resource acquired, so it sets the end state -1.
            /// </summary>
            private void DisposeOpenedResource()
            {
                this.state = -1;
                System.IDisposable openedResource = this.openedResource;
                if (openedResource == null)
                    return;
                openedResource.Dispose();
            }

            private void DisposeConnection()
            {
                this.state = -3;
                this.connection?.Dispose();
            }

            private void DisposeRows()
            {
                this.state = -4;
                System.IDisposable rows = this.rows;
                if (rows == null)
                    return;
                rows.Dispose();
            }

            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset() =>
                throw new System.NotSupportedException();

            [DebuggerHidden]
            System.Collections.Generic.IEnumerator<SourceGroupList> System.Collections.Generic.IEnumerable<SourceGroupList>.GetEnumerator()
            {
                SourceDatabaseReader.GroupListEnumerator enumerator;
                // Reuses this object only while it is at -2 on the creating thread. Otherwise a
                // fresh instance with the same Reader is built, so parallel or repeated passes
                // stay apart.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    enumerator = this;
                }
                else
                    enumerator = new SourceDatabaseReader.GroupListEnumerator(0)
                    {
                        Reader = this.Reader
                    };
                // Per-pass copies of the parameters.
                enumerator.groupIds = this.GroupIds;
                enumerator.cancelToken = this.Token;
                return enumerator;
            }

            [DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                ((IEnumerable<SourceGroupList>)this).GetEnumerator();
        }

        /// <summary>
        /// Lazy reader for the groups with the given keys, read through GetGroups.
        /// </summary>
        internal sealed partial class GroupByKeysIterator : System.Collections.Generic.IEnumerable<SourceGroup>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceGroup>, System.IDisposable, System.Collections.IEnumerator
        {
            /// <summary>
            /// Parameters that GetEnumerator copies into cancelToken and groupIds for each pass.
            /// </summary>
            public System.Threading.CancellationToken Token;
            public string[] GroupIds;
            public SourceDatabaseReader Reader;
            /// <summary>
            /// Enumerator returned by Reader.GetGroups, opened on the first MoveNext and owned by
            /// this object.
            /// </summary>
            private System.Collections.Generic.IEnumerator<SourceGroup> rows;
            private int state;
            private SourceGroup current;
            private int ownerThreadId;
            private System.Threading.CancellationToken cancelToken;
            private string[] groupIds;

            [DebuggerHidden]
            public GroupByKeysIterator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void System.IDisposable.Dispose()
            {
                // Only states -5 and 1 hold the inner enumerator. DisposeRows sets -4, so a second
                // Dispose does nothing.
                if (this.state == -5 || this.state == 1)
                    this.DisposeRows();
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                // GetGroups is called on the first MoveNext rather than in GetEnumerator, so
                // nothing is read until iteration starts.
                if (this.state == 0)
                {
                    this.rows = this.Reader.GetGroups(this.groupIds, this.cancelToken).GetEnumerator();
                    this.state = -5;
                }
                // Any other state, or an exhausted inner enumerator, falls through to Dispose.
                // That releases the inner enumerator once, and later calls find state -4 and
                // return false.
                if ((this.state == -5 || this.state == 1) && this.rows.MoveNext())
                {
                    this.current = this.rows.Current;
                    this.state = 1;
                    return true;
                }
                ((System.IDisposable)this).Dispose();
                return false;
            }

            SourceGroup System.Collections.Generic.IEnumerator<SourceGroup>.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            object System.Collections.IEnumerator.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset() =>
                throw new System.NotSupportedException();

            private void DisposeRows()
            {
                this.state = -4;
                if (this.rows == null)
                    return;
                this.rows.Dispose();
            }

            [DebuggerHidden]
            System.Collections.Generic.IEnumerator<SourceGroup> System.Collections.Generic.IEnumerable<SourceGroup>.GetEnumerator()
            {
                SourceDatabaseReader.GroupByKeysIterator iterator;
                // Same reuse rule as the other classes: the object itself is used only at -2 on
                // its creating thread, otherwise a new one is built.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    iterator = this;
                }
                else
                    iterator = new SourceDatabaseReader.GroupByKeysIterator(0)
                    {
                        Reader = this.Reader
                    };
                iterator.groupIds = this.GroupIds;
                iterator.cancelToken = this.Token;
                return iterator;
            }

            [DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                ((IEnumerable<SourceGroup>)this).GetEnumerator();
        }

        internal sealed partial class DbGroupStatisticsEnumerator : System.Collections.Generic.IEnumerable<SourceDbGroupStatistics>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceDbGroupStatistics>, System.IDisposable, System.Collections.IEnumerator
        {
            /// <summary>
            /// Uses the same state codes as ActivityEnumerator. items holds the enumerator from
            /// Reader.GetGroupStatistics, and in MoveNext it is the only resource opened.
            /// </summary>
            private int state;
            private SourceDbGroupStatistics current;
            private int ownerThreadId;
            public SourceDatabaseReader Reader;
            private System.Threading.CancellationToken cancelToken;
            /// <summary>
            /// Public parameter, copied into cancelToken by GetEnumerator for each pass.
            /// </summary>
            public System.Threading.CancellationToken CancelToken;
            private System.IDisposable openedResource;
            private System.Data.SqlServerCe.SqlCeConnection connection;
            private System.Collections.Generic.IEnumerator<object[]> rows;
            private System.Collections.Generic.IEnumerator<SourceDbGroupStatistics> items;

            SourceDbGroupStatistics System.Collections.Generic.IEnumerator<SourceDbGroupStatistics>.Current => this.current;

            object System.Collections.IEnumerator.Current => this.current;

            [DebuggerHidden]
            public DbGroupStatisticsEnumerator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void System.IDisposable.Dispose()
            {
                // At states -5 and 1 this runs DisposeRows, DisposeOpenedResource and
                // DisposeConnection in turn, each skipping a null field, and ends at -1. The
                // nested finally blocks keep the later steps running if an earlier one throws.
                int previousState = this.state;
                if (previousState != -3 && previousState != -4 && previousState != -5 && previousState != 1)
                    return;
                try
                {
                    if (previousState != -4 && previousState != -5 && previousState != 1)
                        return;
                    try
                    {
                        if (previousState == -5 || previousState == 1)
                            this.DisposeRows();
                    }
                    finally
                    {
                        this.DisposeOpenedResource();
                    }
                }
                finally
                {
                    this.DisposeConnection();
                }
            }

            /// <summary>
            /// Reads the same rows as GetGroupStatistics, through it.
            /// </summary>
            bool System.Collections.IEnumerator.MoveNext()
            {
                // GetGroupStatistics is called lazily on the first MoveNext, with the per-pass
                // token.
                if (this.state == 0)
                {
                    this.items = this.Reader.GetGroupStatistics(this.cancelToken).GetEnumerator();
                    this.state = -5;
                }
                // Once the inner sequence ends, Dispose releases it and the state drops to -1, so
                // further calls skip both branches and return false.
                if ((this.state == -5 || this.state == 1) && this.items.MoveNext())
                {
                    this.current = this.items.Current;
                    this.state = 1;
                    return true;
                }
                ((System.IDisposable)this).Dispose();
                return false;
            }

            /// <summary>
            /// Disposes both row holders, rows and then items; the ?. operator skips whichever is
            /// null.
            /// </summary>
            private void DisposeRows()
            {
                this.state = -4;
                this.rows?.Dispose();
                this.items?.Dispose();
            }

            private void DisposeOpenedResource()
            {
                this.state = -3;
                this.openedResource?.Dispose();
            }

            private void DisposeConnection()
            {
                this.state = -1;
                this.connection?.Dispose();
            }

            void System.Collections.IEnumerator.Reset() =>
                throw new System.NotSupportedException();

            System.Collections.Generic.IEnumerator<SourceDbGroupStatistics> System.Collections.Generic.IEnumerable<SourceDbGroupStatistics>.GetEnumerator()
            {
                // The object is reused only while it is still at -2 on the creating thread. The
                // state is then set to 0 on whichever instance is returned.
                var enumerator = this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId
                    ? this
                    : new SourceDatabaseReader.DbGroupStatisticsEnumerator(0) { Reader = this.Reader };
                enumerator.state = 0;
                enumerator.cancelToken = this.CancelToken;
                return enumerator;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                ((IEnumerable<SourceDbGroupStatistics>)this).GetEnumerator();
        }
    }
}
