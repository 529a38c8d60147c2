using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// One pinned tag of the settings document; the code reads none of its values, so they are
    /// kept as stored.
    /// </summary>
    public class SourcePinnedTag
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
