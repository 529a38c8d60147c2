/*
 * Registers DynamicSettings as a document type with the document database when constructed, then
 * saves a settings instance through CreateAsync and returns what that call gives back.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.AppSettings
{
    /// <summary>
    /// Stores the migrated settings as one document.
    /// </summary>
    public class SettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // Configuring here ensures the type is known to the database before any SaveAsync
            // call.
            documentDatabase.Configure(DocumentConfiguration.Create<DynamicSettings>());
        }

        public Task<DynamicSettings> SaveAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(settings, cancellationToken);
        }
    }
}
