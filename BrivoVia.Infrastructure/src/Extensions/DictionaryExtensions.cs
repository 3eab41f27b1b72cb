using System.Collections.Generic;

namespace BrivoVia.Infrastructure.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value stored under key, or the type's default when the key is not there.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }
    }
}
