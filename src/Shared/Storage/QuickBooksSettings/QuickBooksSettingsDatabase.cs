using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
    /// The QuickBooks export settings, with the values of the source's export settings.
    /// </summary>
    public class QuickBooksSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
