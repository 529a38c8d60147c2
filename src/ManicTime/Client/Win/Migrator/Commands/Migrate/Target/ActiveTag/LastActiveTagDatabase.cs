/*
 * Writes the migrated last-active-tag state into a document database. The constructor registers a
 * configuration for each of the four document types. Each Update method then passes one such
 * document to CreateAsync and awaits it. The database instance is supplied by the caller and held
 * for the object's lifetime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        private readonly DocumentDatabase _documentDb;

        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDb = documentDatabase;

            // Registration happens in the constructor, so every type is configured before any
            // Update method can store it; each configuration is built from the type itself through
            // DocumentConfiguration.Create.
            _documentDb.Configure<LastTimerDurations>(DocumentConfiguration.Create<LastTimerDurations>());
            _documentDb.Configure<LastActiveTagController>(DocumentConfiguration.Create<LastActiveTagController>());
            _documentDb.Configure<LastPomodoroTag>(DocumentConfiguration.Create<LastPomodoroTag>());
            _documentDb.Configure<LastStopwatchTag>(DocumentConfiguration.Create<LastStopwatchTag>());
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context; the other three Update methods follow the same pattern.
            await _documentDb.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await _documentDb.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await _documentDb.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await _documentDb.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }
    }
}
