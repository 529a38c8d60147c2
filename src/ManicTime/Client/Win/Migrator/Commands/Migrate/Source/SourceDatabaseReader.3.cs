using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Lazy single-pass reader for one activity's rows; the same object serves as sequence and
        /// enumerator, and the connection, a resource and the row reader stay open only while
        /// enumeration is in progress.
        /// </summary>
        internal sealed class ActivityEnumerator : System.Collections.Generic.IEnumerable<SourceActivity>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceActivity>, System.IDisposable, System.Collections.IEnumerator
        {
            SourceActivity System.Collections.Generic.IEnumerator<SourceActivity>.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            object System.Collections.IEnumerator.Current
            {
                [DebuggerHidden]
                get => (object)this.current;
            }
            public System.Threading.CancellationToken Token;
            public int ActivityId;
            private System.IDisposable openedResource;
            private System.Collections.Generic.IEnumerator<object[]> rows;
            public SourceDatabaseReader Reader;
            private System.Data.SqlServerCe.SqlCeConnection connection;
            private int state;
            private SourceActivity current;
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
                // State tells how far setup got: -3 means the connection is open, -4 adds the
                // opened resource, -5 or 1 adds the row reader. Only what was acquired is
                // released, innermost first.
                int previousState = this.state;
                if (previousState != -3 && previousState != -4 && previousState != -5 && previousState != 1)
                    return;
                // Nested try/finally blocks ensure the connection is released even if disposing
                // the rows or the resource throws.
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
                // Any exception before finished is set, including a cancellation, runs Dispose in
                // the finally block so a failed step never leaves the connection open.
                bool finished = false;
                try
                {
                    switch (this.state)
                    {
                        case 0:
                            // -1 while acquiring, so if opening the connection throws, Dispose
                            // sees nothing to release.
                            this.state = -1;
                            this.connection = SingletonHolder488.gnd(this.Reader, this.cancelToken);
                            // Set straight after the connection exists, so a cancellation on the
                            // next line still makes Dispose close it.
                            this.state = -3;
                            this.cancelToken.ThrowIfCancellationRequested();
                            string commandText = Formatter.dgs(StringTable.dar(16972), ConsoleWriter.dfu(StringTable.dar(17348), (object)this.activityId));
                            this.openedResource = ConnectionOpener.duk(StringTable.dar(17070), null);
                            // Set after the resource is obtained so Dispose covers it from here
                            // on.
                            this.state = -4;
                            this.rows = SingletonHolder516.gph(this.connection, commandText, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
                            this.state = -5;
                            break;
                        // State 1 means a row was returned last time; switch back to -5 so a throw
                        // while reading the next row releases everything.
                        case 1:
                            this.state = -5;
                            break;
                        // Covers disposed or finished enumerators: further MoveNext calls keep
                        // returning false without touching the database.
                        default:
                            finished = true;
                            return false;
                    }
                    if (this.rows.MoveNext())
                    {
                        object[] row = this.rows.Current;
                        // The resource opened before the query is released once the first row
                        // arrives, so it spans only the query's start; the null check makes later
                        // rows skip it.
                        System.IDisposable resource = this.openedResource;
                        if (resource != null)
                            resource.Dispose();
                        this.openedResource = null;
                        // Checked per row, so a long read stops between rows when cancelled.
                        this.cancelToken.ThrowIfCancellationRequested();
                        this.current = SingletonHolder572.gtp(
                            SingletonHolder519.gpn(row[0]),
                            SingletonHolder520.gpp(row[1], null),
                            SingletonHolder550.grx(row[2]),
                            SingletonHolder550.grx(row[IntConstants.dau(6)]),
                            SingletonHolder571.gtn(SingletonHolder570.gtl(row[IntConstants.dau(15)]), SingletonHolder570.gtl(row[IntConstants.dau(14)])),
                            SingletonHolder571.gtn(SingletonHolder570.gtl(row[6]), SingletonHolder570.gtl(row[7])),
                            SingletonHolder520.gpp(row[IntConstants.dau(34)], null));
                        // Parked at 1 while the caller holds the current item, so disposing
                        // mid-sequence closes the rows, resource and connection.
                        this.state = 1;
                        finished = true;
                        return true;
                    }
                    // Normal end: release in reverse order of acquisition and clear the fields so
                    // a repeated Dispose has nothing left to close.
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

            private void DisposeRows()
            {
                // Each release step moves state down one level before closing, so Dispose
                // triggered after a throw here does not close the same object twice.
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

            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset() =>
                throw new System.NotSupportedException();

            [DebuggerHidden]
            System.Collections.Generic.IEnumerator<SourceActivity> System.Collections.Generic.IEnumerable<SourceActivity>.GetEnumerator()
            {
                SourceDatabaseReader.ActivityEnumerator enumerator;
                // Only the thread that built the sequence, and only on first use (-2), reuses this
                // instance; any other call gets a fresh enumerator so concurrent or repeated
                // enumerations do not share a connection.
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
                // Parameters are copied from the public fields at the moment enumeration starts,
                // so changing them afterwards affects only later enumerations.
                enumerator.activityId = this.ActivityId;
                enumerator.cancelToken = this.Token;
                return enumerator;
            }

            [DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                (System.Collections.IEnumerator)((IEnumerable<SourceActivity>)this).GetEnumerator();
        }

        /// <summary>
        /// Lazy reader for group lists with their parent links. Unlike the activity reader, the
        /// resource is acquired before the connection and released last, and it stays held for the
        /// whole enumeration.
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
                get => (object)this.current;
            }
            public System.Threading.CancellationToken Token;
            public int[] GroupIds;
            private System.IDisposable openedResource;
            private System.Data.SqlServerCe.SqlCeConnection connection;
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
                // Levels here: -3 means only the resource is held, -4 adds the connection, -5 or 1
                // adds the row reader; release runs rows, then connection, then resource.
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
                bool finished = false;
                try
                {
                    switch (this.state)
                    {
                        case 0:
                            this.state = -1;
                            // The resource is acquired first, while state is still -1, so a
                            // failure here leaves nothing for Dispose to release.
                            this.openedResource = ConnectionOpener.duk(StringTable.dar(17770), null);
                            this.state = -3;
                            this.connection = SingletonHolder488.gnd(this.Reader, this.cancelToken);
                            this.state = -4;
                            this.cancelToken.ThrowIfCancellationRequested();
                            // Both queries are built by joining the same group ids into the text.
                            // An empty id array yields an empty list inside the query text.
                            string commandText1 = PasswordStringResolver.drc(StringTable.dar(17665), string.Join<int>(StringTable.dar(21493), (IEnumerable<int>)this.groupIds), StringTable.dar(17567));
                            IEnumerable<object[]> lookupRows = SingletonHolder516.gph(this.connection, commandText1, Array.Empty<KeyValuePair<string, object>>());
                            // The selectors are cached in static fields on first use, so later
                            // enumerations reuse the same delegates.
                            IEnumerable<Trio<int, int, int>> triples = Enumerable.Select(lookupRows, FolderKeySelectors.ToTripleSelector ?? (FolderKeySelectors.ToTripleSelector = FolderKeySelectors.Instance.ToTriple));
                            IEnumerable<IGrouping<int, Trio<int, int, int>>> groups = Enumerable.GroupBy(triples, FolderKeySelectors.TripleKeySelector ?? (FolderKeySelectors.TripleKeySelector = FolderKeySelectors.Instance.TripleValue));
                            // The first query is read in full before the second starts: its rows
                            // become triples, are grouped by key, and give one sorted id array per
                            // key. A duplicate key would throw in ToDictionary, but GroupBy has
                            // already merged duplicates.
                            this.groupLookup = Enumerable.ToDictionary(
                                groups,
                                FolderKeySelectors.GroupSizeSelector ?? (FolderKeySelectors.GroupSizeSelector = FolderKeySelectors.Instance.GroupValue),
                                FolderKeySelectors.GroupToArraySelector ?? (FolderKeySelectors.GroupToArraySelector = FolderKeySelectors.Instance.GroupToSortedArray));
                            // A second cancellation check sits between the in-memory lookup and
                            // the row query, so a cancel during the lookup load avoids starting
                            // the second read.
                            this.cancelToken.ThrowIfCancellationRequested();
                            string commandText2 = PasswordStringResolver.drc(StringTable.dar(17149), string.Join<int>(StringTable.dar(21493), (IEnumerable<int>)this.groupIds), StringTable.dar(17567));
                            this.rows = SingletonHolder516.gph(this.connection, commandText2, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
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
                        object[] objArray = this.rows.Current;
                        this.cancelToken.ThrowIfCancellationRequested();
                        // Each row's parent links come from the prebuilt lookup keyed by the row's
                        // first column, so no query runs per row.
                        this.current = SingletonHolder564.gsz(SingletonHolder519.gpn(objArray[0]), SingletonHolder551.grz(objArray[1]), SingletonHolder550.grx(objArray[2]), SingletonHolder563.gsx(this.groupLookup, SingletonHolder519.gpn(objArray[0])));
                        this.state = 1;
                        finished = true;
                        return true;
                    }
                    // Normal end: close rows, drop the lookup, then the connection, then the
                    // resource, matching the order Dispose uses.
                    this.DisposeRows();
                    this.rows = null;
                    // The lookup holds every link for the requested groups, so clearing it frees
                    // that memory as soon as enumeration ends.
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

            private void DisposeOpenedResource()
            {
                // The resource is the outermost level here, so releasing it returns the state to
                // -1, meaning nothing is held.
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
                System.IDisposable rows = (System.IDisposable)this.rows;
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
                SourceDatabaseReader.GroupListEnumerator sourceGroupListFactory;
                // Same reuse rule as the activity reader: first use on the creating thread returns
                // this object, and every other call gets a new one with the group ids and token
                // copied over.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    sourceGroupListFactory = this;
                }
                else
                    sourceGroupListFactory = new SourceDatabaseReader.GroupListEnumerator(0)
                    {
                        Reader = this.Reader
                    };
                sourceGroupListFactory.groupIds = this.GroupIds;
                sourceGroupListFactory.cancelToken = this.Token;
                return (System.Collections.Generic.IEnumerator<SourceGroupList>)sourceGroupListFactory;
            }

            [DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                (System.Collections.IEnumerator)((IEnumerable<SourceGroupList>)this).GetEnumerator();
        }

        internal sealed partial class GroupByKeysIterator : System.Collections.Generic.IEnumerable<SourceGroup>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceGroup>, System.IDisposable, System.Collections.IEnumerator
        {
            SourceGroup System.Collections.Generic.IEnumerator<SourceGroup>.Current
            {
                [DebuggerHidden]
                get => this.current;
            }
            object System.Collections.IEnumerator.Current
            {
                [DebuggerHidden]
                get => (object)this.current;
            }
            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset() =>
                throw new System.NotSupportedException();

            /// <summary>
            /// Moving to -4 first means a later Dispose treats the row reader as already released.
            /// </summary>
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
                return (System.Collections.Generic.IEnumerator<SourceGroup>)iterator;
            }

            [DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
                (System.Collections.IEnumerator)((IEnumerable<SourceGroup>)this).GetEnumerator();
        }

        internal sealed partial class DbGroupStatisticsEnumerator : System.Collections.Generic.IEnumerable<SourceDbGroupStatistics>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<SourceDbGroupStatistics>, System.IDisposable, System.Collections.IEnumerator
        {
            private int state;
            private SourceDbGroupStatistics current;
            private int ownerThreadId;
            public SourceDatabaseReader Reader;
            private System.Threading.CancellationToken cancelToken;
            public System.Threading.CancellationToken CancelToken;
            private System.IDisposable openedResource;
            private System.Data.SqlServerCe.SqlCeConnection connection;
            private System.Collections.Generic.IEnumerator<object[]> rows;

            [DebuggerHidden]
            public DbGroupStatisticsEnumerator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void System.IDisposable.Dispose()
            {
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
                            SingletonHolder575.gtv(this);
                    }
                    finally
                    {
                        SingletonHolder576.gtx(this);
                    }
                }
                finally
                {
                    SingletonHolder577.gtz(this);
                }
            }
        }
    }
}
