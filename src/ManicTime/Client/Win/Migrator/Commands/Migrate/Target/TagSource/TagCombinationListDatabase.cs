/*
 * Saves tag combination lists as new documents. Before each save, the key from the save metadata
 * is copied into the list's Id, so a stored list's Id matches its key.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Stores the tag combinations of each tag source instance under the instance's id.
    /// </summary>
    public class TagCombinationListDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The configuration is registered in the constructor, so it is in place before any
            // SaveAsync.
            documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationListDto>()
                .UsesKeyProperty(x => x.Id, false)
                .AddBeforeSaveHandler((list, metadata) =>
                {
                    // The Id setter is private, so the key goes in through SetId.
                    list.SetId(metadata.Key);
                    return list;
                }));
        }

        public Task<TagCombinationListDto> SaveAsync(TagCombinationListDto list, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(list, cancellationToken);
        }
    }
}
