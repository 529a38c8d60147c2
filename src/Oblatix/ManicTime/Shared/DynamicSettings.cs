using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>
    /// Immutable set of named settings: Set returns a new instance and leaves this one as it is.
    /// </summary>
    public class DynamicSettings
    {
        private readonly Dictionary<string, object> values;

        public DynamicSettings()
            : this(new Dictionary<string, object>())
        {
        }

        public DynamicSettings(IDictionary<string, object> values)
        {
            this.values = new Dictionary<string, object>(values);
        }

        public IReadOnlyDictionary<string, object> Values => values;

        /// <summary>
        /// Null for a missing key.
        /// </summary>
        public object this[string key] => values.TryGetValue(key, out var value) ? value : null;

        public DynamicSettings Set(string key, object value)
        {
            var copy = new Dictionary<string, object>(values);
            copy[key] = value;
            return new DynamicSettings(copy);
        }
    }

    /// <summary>
    /// Gives the folders of the temporary files, each named after the file it is for. The path is
    /// relative: callers place it under the database directory, and create it when they write there.
    /// </summary>
    public class TempFileHandler
    {
        public string GetTempDir(string name)
        {
            return System.IO.Path.GetFileName(name);
        }
    }
}
