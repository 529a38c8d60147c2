using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The QuickBooks export plug-in's settings document; the code reads none of its values.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
