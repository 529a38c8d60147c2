/*
 * Saves tag source instances as new documents. Before each save, the key from the save metadata is
 * written into the document's Id, so a stored instance's Id always matches the key it is stored
 * under.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Stores tag source instances; each comes back with the id it is stored under.
    /// </summary>
    public class TagSourceInstanceDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The configuration is registered in the constructor, so it applies to every
            // SaveAsync.
            documentDatabase.Configure(DocumentConfiguration.Create<TagSourceInstanceDocument>()
                .UsesKeyProperty(x => x.Id, false)
                .AddBeforeSaveHandler((document, metadata) =>
                {
                    document.Id = metadata.Key;
                    return document;
                }));
        }

        public Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument document, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(document, cancellationToken);
        }
    }
}
