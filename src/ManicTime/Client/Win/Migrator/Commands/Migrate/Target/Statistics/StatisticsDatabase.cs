/*
 * Registers the statistics group document type with a shared document database and saves groups
 * through it. The constructor sets the document's name and key, a group key built from the name,
 * the fields that stay queryable, and a before-save hook. SaveAsync then picks create or update by
 * looking at the id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // The group key is the name trimmed and lowercased, so " Work " and "work" both become
            // "work". The before-save hook returns a new copy of the group carrying the metadata's
            // key, timestamp and storage time.
            documentDatabase.Configure<StatisticsGroupDto>(DocumentConfiguration.Create<StatisticsGroupDto>()
                .WithName("STATISTICS_GROUP_DOCUMENT_NAME")
                .UsesKeyProperty(x => x.StatisticsGroupId, false)
                .UsesGroupKey(x => x.Name, key => key.Trim().ToLowerInvariant())
                .AlwaysQueryableBy(x => x.UpdatedUtcTime, false)
                .AlwaysQueryableBy(x => x.Timestamp)
                .AddBeforeSaveHandler((s, metadata) => s.SetMetadata(
                    metadata.Key,
                    metadata.Timestamp,
                    metadata.StorageTimeUtc))
            );
        }

        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            // An id of 0 marks a group that was never stored, because the short StatisticsGroupDto
            // constructor leaves the id at its default of 0.
            if (statisticsGroup.StatisticsGroupId == 0)
            {
                return await documentDatabase.CreateAsync(statisticsGroup, cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                return await documentDatabase.UpdateAsync(statisticsGroup, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
