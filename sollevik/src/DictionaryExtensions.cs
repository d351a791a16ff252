/*
 * Looks up dictionary keys without throwing on a miss, returning default(T), a given fallback, or
 * a value that is created once and stored for later lookups.
 */
using System.Collections.Generic;

namespace sollevik
{
    public static class DictionaryExtensions
    {
        public static T GetOrDefault<K, T>(this IDictionary<K, T> dictionary, K key)
        {
            T t;

            if (dictionary.TryGetValue(key, out t))
                return t;

            return default(T);
        }

        public static T GetOrDefault<K, T>(this IDictionary<K, T> dictionary, K key, T defaultValue)
        {
            T t;

            if (dictionary.TryGetValue(key, out t))
                return t;

            return defaultValue;
        }

        /// <summary>
        /// A missing key gets the value that create makes, which is stored and returned.
        /// </summary>
        public static T GetOrInitialize<K, T>(this IDictionary<K, T> dictionary, K key, System.Func<T> create)
        {
            T t;

            // create runs only when TryGetValue misses, so a key already stored with null or zero
            // keeps that value and is not replaced.
            if (!dictionary.TryGetValue(key, out t))
                dictionary[key] = t = create();

            return t;
        }
    }
}
