using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// Stores the QuickBooks export settings as one document.
    /// </summary>
    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<QuickBooksSettings>());
        }

        public Task<QuickBooksSettings> SaveAsync(QuickBooksSettings settings, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(settings, cancellationToken);
        }
    }

    /// <summary>
    /// The QuickBooks export settings; the conversion from the source settings gives it its
    /// members.
    /// </summary>
    public class QuickBooksSettings
    {
    }
}
