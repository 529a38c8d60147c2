using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value stored under the key, or the type's default when the key is absent.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        /// <summary>
        /// Adds each entry; a key already present throws.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            foreach (var entry in entries)
                dictionary.Add(entry.Key, entry.Value);
        }
    }
}
