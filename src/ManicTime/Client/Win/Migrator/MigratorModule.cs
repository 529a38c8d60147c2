/*
 * Registers the migrator's services with an Autofac container and provides an in-memory settings
 * source whose contents can be swapped at runtime, alongside three immutable generic holders with
 * value equality. Pair, Triple and Trio store two or three values, compare them field by field
 * with the default equality comparers, and build a hash by repeated multiply-by-17 accumulation.
 * Load registers most databases and the progress report as singletons, so every consumer resolved
 * from one container shares them. MigratorSettingsSource replaces its whole settings set on each
 * UpdateAsync and finishes synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines;
using Shared.Storage.Timesheets;

/// <summary>
/// Immutable two-value holder; two Pairs are equal exactly when both components are equal by their
/// default comparers, and then they also hash alike.
/// </summary>
sealed class Pair<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T0 _T0;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T1 _T1;

    [System.Diagnostics.DebuggerHidden]
    public Pair(T0 _T0, T1 _T1)
    {
        this._T0 = _T0;
        this._T1 = _T1;
    }

    public T0 First { get { return this._T0; } }
    public T1 Second { get { return this._T1; } }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        // The as-cast yields null for null or for any other type, so Equals returns false rather
        // than throwing.
        var that = value as Pair<T0, T1>;
        return that != null
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this._T0, that._T0)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this._T1, that._T1);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // The seed is multiplied by 17 and the first hash added, then that sum is multiplied by 17
        // and the second hash added; unchecked lets overflow wrap instead of throwing, and the
        // default comparer gives 0 for null components.
        return unchecked((473371519 * 17
            + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this._T0))
            * 17 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this._T1));
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return $"{{ T0 = {this._T0}, T1 = {this._T1} }}";
    }
}

/// <summary>
/// Three-value holder following the same equality and hashing scheme as Pair.
/// </summary>
sealed class Triple<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T0 _T0;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T1 _T1;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T2 _T2;

    [System.Diagnostics.DebuggerHidden]
    public Triple(T0 _T0, T1 _T1, T2 _T2)
    {
        this._T0 = _T0;
        this._T1 = _T1;
        this._T2 = _T2;
    }

    public T0 First { get { return this._T0; } }
    public T1 Second { get { return this._T1; } }
    public T2 Third { get { return this._T2; } }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        // A Trio holding identical values is a different type, so it fails this cast and never
        // equals a Triple.
        var that = value as Triple<T0, T1, T2>;
        return that != null
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this._T0, that._T0)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this._T1, that._T1)
            && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this._T2, that._T2);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return unchecked(((473371521 * 17 
            + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this._T0))
            * 17 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this._T1))
            * 17 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this._T2));
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return $"{{ T0 = {this._T0}, T1 = {this._T1}, T2 = {this._T2} }}";
    }
}

/// <summary>
/// Same shape as Triple but a separate type with its own hash seed, so the two are never
/// interchangeable as dictionary keys.
/// </summary>
sealed class Trio<T0, T1, T2>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T0 _T0;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T1 _T1;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly T2 _T2;

    [System.Diagnostics.DebuggerHidden]
    public Trio(T0 _T0, T1 _T1, T2 _T2)
    {
        this._T0 = _T0;
        this._T1 = _T1;
        this._T2 = _T2;
    }

    public T0 First { get { return this._T0; } }
    public T1 Second { get { return this._T1; } }
    public T2 Third { get { return this._T2; } }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object value)
    {
        var that = value as Trio<T0, T1, T2>;
        return that != null
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this._T0, that._T0)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this._T1, that._T1)
            && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this._T2, that._T2);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        return unchecked(((473371527 * 17 
            + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this._T0))
            * 17 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this._T1))
            * 17 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this._T2));
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return $"{{ T0 = {this._T0}, T1 = {this._T1}, T2 = {this._T2} }}";
    }
}

namespace ManicTime.Client.Win.Migrator
{
    /// <summary>
    /// Autofac calls Load once while the container is built, and later resolutions follow the
    /// lifetimes set here.
    /// </summary>
    public class MigratorModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationController>().SingleInstance();

            // There is no SingleInstance here, so each resolution takes a fresh snapshot
            // reflecting the settings at that moment.
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>().CreateSnapshot());

            // One shared instance answers requests for both SqlDocumentDatabase and
            // DocumentDatabase, so both views use the same provider and sequence.
            builder.Register(c => new SqlDocumentDatabase(
                    c.Resolve<SqliteDocumentDatabaseProvider>(),
                    c.Resolve<SqliteSequence>())).As<SqlDocumentDatabase>().As<DocumentDatabase>().SingleInstance();

            builder.RegisterType<TargetCoreDatabase>().SingleInstance();
            // The target core database also creates the timelines' change logs.
            builder.Register<ITimelineService>(c => c.Resolve<TargetCoreDatabase>());
            builder.RegisterType<StatisticsDatabase>().SingleInstance();

            builder.RegisterType<TimesheetDatabase>().SingleInstance();
            builder.RegisterType<SettingsDatabase>().SingleInstance();
            builder.RegisterType<LastActiveTagDatabase>().SingleInstance();

            builder.RegisterType<RecentSearchesDatabase>().SingleInstance();
            builder.RegisterType<QuickBooksSettingsDatabase>().SingleInstance();
            builder.RegisterType<TagSourceInstanceDatabase>().SingleInstance();
            builder.RegisterType<TagCombinationListDatabase>().SingleInstance();

            // Without SingleInstance, each resolution of IMigratorService creates a new protector.
            builder.RegisterType<DpapiStringProtector>().As<IMigratorService>();

            // Shared so that every step reports into the same progress object.
            builder.RegisterType<ProgressReport>().SingleInstance();
        }
    }

    /// <summary>
    /// Settings live only in memory; IDynamicSettingsSourceUpdater lets callers push a complete
    /// replacement.
    /// </summary>
    public class MigratorSettingsSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSource(DynamicSettings settings)
            : base(settings) { }

        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            // The swap happens before returning, so the already completed task reports success and
            // the token is not consulted.
            Replace(settings);
            return Task.FromResult(true);
        }
    }
}
