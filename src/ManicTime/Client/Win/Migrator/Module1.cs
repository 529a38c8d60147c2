/// <summary>
/// Immutable pair with value equality, so two instances holding equal components compare equal and
/// hash alike, which makes it usable as a dictionary or set key.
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
        // A null argument or an object of any other type yields false. Components themselves may
        // be null, because EqualityComparer.Default handles null for both Equals and GetHashCode.
        var that = value as Pair<T0, T1>;
        return that != null
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this._T0, that._T0)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this._T1, that._T1);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Hash mixes the components in order, so swapping First and Second normally gives a
        // different hash. unchecked lets the multiply wrap on overflow instead of throwing.
        return unchecked((473371519 * 17
            + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this._T0))
            * 17 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this._T1));
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        // Labels use the component positions T0 and T1, not the property names First and Second.
        return $"{{ T0 = {this._T0}, T1 = {this._T1} }}";
    }
}

/// <summary>
/// Three-component counterpart of Pair, with the same equality, hashing and null rules.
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
        var that = value as Triple<T0, T1, T2>;
        return that != null
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this._T0, that._T0)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this._T1, that._T1)
            && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this._T2, that._T2);
    }

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Its seed differs from Pair's, so a Triple never shares Pair's hashing start value.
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
/// Same shape as Triple but a distinct type. A Trio never equals a Triple with identical
/// components, because the "as" cast fails.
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
        // Seed differs again, keeping Trio hashes separate from Triple hashes.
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
    /// Registers the migrator's controller, the settings snapshot, the document database and each
    /// target database with the container.
    /// </summary>
    public class MigratorModule : Autofac.Module
    {
        protected override void Load(Autofac.ContainerBuilder builder)
        {
            RegistrationHelper.ddw(Autofac.RegistrationExtensions.RegisterType<ApplicationController>(builder));

            // The snapshot is built from GlobalAppSettings whenever it is resolved, so it reflects
            // the settings at resolution time.
            Autofac.RegistrationExtensions.Register<Oblatix.ManicTime.Shared.AppSettings.IGlobalAppSettingsSnapshot>(builder, _ => SettingsSnapshotFactory.dew(Autofac.ResolutionExtensions.Resolve<Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings>(_)));

            // The document database is built from the SQLite provider and the SQLite sequence, so
            // both must be registered elsewhere in the container.
            DatabaseRegistrar.ddy(Autofac.RegistrationExtensions.Register<Shared.Storage.DocumentDb.SqlDocumentDatabase>(builder, _ => DocumentDbFactory.dey(
                    Autofac.ResolutionExtensions.Resolve<Shared.Storage.Sqlite.DocumentDb.SqliteDocumentDatabaseProvider>(_),
                    Autofac.ResolutionExtensions.Resolve<Shared.Storage.Sqlite.Sequences.SqliteSequence>(_))));

            TargetCoreRegistrar.dea(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.TargetCoreDatabase>(builder));
            // The target core database also creates the timelines' change logs.
            Autofac.RegistrationExtensions.Register<Shared.Storage.Timelines.ITimelineService>(builder, _ => Autofac.ResolutionExtensions.Resolve<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core.TargetCoreDatabase>(_));
            StatisticsRegistrar.dec(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics.StatisticsDatabase>(builder));

            TimesheetRegistrar.dee(Autofac.RegistrationExtensions.RegisterType<Shared.Storage.Timesheets.TimesheetDatabase>(builder));
            SettingsRegistrar.deg(Autofac.RegistrationExtensions.RegisterType<Shared.Storage.AppSettings.SettingsDatabase>(builder));
            LastActiveTagRegistrar.dei(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag.LastActiveTagDatabase>(builder));

            RecentSearchesRegistrar.dek(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch.RecentSearchesDatabase>(builder));
            QuickBooksRegistrar.dem(Autofac.RegistrationExtensions.RegisterType<Shared.Storage.QuickBooksSettings.QuickBooksSettingsDatabase>(builder));
            TagSourceRegistrar.deo(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.TagSourceInstanceDatabase>(builder));
            TagCombinationRegistrar.deq(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.TagCombinationListDatabase>(builder));

            // DpapiStringProtector is exposed only as IMigratorService, so it can't be resolved by
            // its concrete type.
            Autofac.RegistrationExtensions.RegisterType<DpapiStringProtector>(builder).As<IMigratorService>();

            ProgressReportRegistrar.des(Autofac.RegistrationExtensions.RegisterType<ManicTime.Client.Win.Migrator.Commands.Migrate.ProgressReport>(builder));
        }
    }

    /// <summary>
    /// In-memory settings source that also accepts dynamic setting updates.
    /// </summary>
    public class MigratorSettingsSourceSource : Oblatix.ManicTime.Shared.AppSettings.MemorySettingsSource, Oblatix.ManicTime.Shared.AppSettings.IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSourceSource(Oblatix.ManicTime.Shared.DynamicSettings settings)
            : base(settings) { }

        /// <summary>
        /// Applies the update synchronously and returns an already completed task. The cancellation
        /// token is not observed.
        /// </summary>
        public System.Threading.Tasks.Task UpdateAsync(Oblatix.ManicTime.Shared.DynamicSettings settings, System.Threading.CancellationToken cancellationToken)
        {
            SettingsUpdater.dfa(this, settings);
            return System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
