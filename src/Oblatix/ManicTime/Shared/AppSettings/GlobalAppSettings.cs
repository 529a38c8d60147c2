/*
 * Wraps one in-memory settings instance and hands it out two ways. A snapshot keeps the instance
 * it was given for reading. An updater starts from that same instance and builds new ones through
 * Set, leaving the original untouched. SaveAsync passes the final instance to the source updater
 * and does not itself change the memory source, so later snapshots see a change only after
 * something calls Replace.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// Keys for looking up DynamicSettings values; LocalDataConnectionString's stored key is
    /// "DatabasePath", not its own name.
    /// </summary>
    public static class AppSettingKey
    {
        public const string DataDirectory = "DataDirectory";
        public const string DatabaseDirectory = "DatabaseDirectory";
        public const string LocalDataConnectionString = "DatabasePath";
        public const string TagShortcuts = "TagShortcuts";
        public const string PinnedTags = "PinnedTags";
    }

    /// <summary>
    /// Read-only view of a single settings instance; both directory properties are null when the
    /// key is missing or holds a non-string.
    /// </summary>
    public interface IGlobalAppSettingsSnapshot
    {
        DynamicSettings Settings { get; }

        string DataDirectory { get; }

        string DatabaseDirectory { get; }
    }

    /// <summary>
    /// Receives the complete settings an updater built, not only the changed keys.
    /// </summary>
    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Settings held in memory for the length of the run.
    /// </summary>
    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; private set; }

        /// <summary>
        /// Swaps the whole instance; snapshots and updaters made earlier keep the one they
        /// captured.
        /// </summary>
        public void Replace(DynamicSettings settings)
        {
            Settings = settings;
        }
    }

    /// <summary>
    /// The application's settings: snapshots read them, updaters write them back through the
    /// source's updater.
    /// </summary>
    public class GlobalAppSettings
    {
        private readonly MemorySettingsSource source;
        private readonly IDynamicSettingsSourceUpdater sourceUpdater;

        public GlobalAppSettings(MemorySettingsSource source, IDynamicSettingsSourceUpdater sourceUpdater)
        {
            this.source = source;
            this.sourceUpdater = sourceUpdater;
        }

        public IGlobalAppSettingsSnapshot CreateSnapshot()
        {
            // The snapshot holds this instance, so a later Replace does not show through it.
            return new Snapshot(source.Settings);
        }

        public Task<Updater> CreateUpdaterAsync(CancellationToken cancellationToken)
        {
            // Completes synchronously with an updater that starts from the current settings.
            return Task.FromResult(new Updater(source.Settings, sourceUpdater));
        }

        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            public Snapshot(DynamicSettings settings)
            {
                Settings = settings;
            }

            public DynamicSettings Settings { get; }

            public string DataDirectory => Settings[AppSettingKey.DataDirectory] as string;

            public string DatabaseDirectory => Settings[AppSettingKey.DatabaseDirectory] as string;
        }

        /// <summary>
        /// Collects changes to the settings as they were when it was created; nothing is written
        /// until SaveAsync.
        /// </summary>
        public class Updater : IDisposable
        {
            private readonly IDynamicSettingsSourceUpdater sourceUpdater;
            private DynamicSettings settings;

            public Updater(DynamicSettings settings, IDynamicSettingsSourceUpdater sourceUpdater)
            {
                this.settings = settings;
                this.sourceUpdater = sourceUpdater;
            }

            public void Set(string key, object value)
            {
                // DynamicSettings.Set returns a copy, so the instance shared with snapshots never
                // changes; only this field moves forward.
                settings = settings.Set(key, value);
            }

            public Task SaveAsync(CancellationToken cancellationToken)
            {
                return sourceUpdater.UpdateAsync(settings, cancellationToken);
            }

            /// <summary>
            /// Holds nothing to release; changes not passed to SaveAsync are simply dropped.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
