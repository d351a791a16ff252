using System.Collections.Generic;

namespace sollevik
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A missing key gives default(T), which cannot be told apart from a stored default without
        /// TryGetValue.
        /// </summary>
        public static T GetOrDefault<K, T>(this Dictionary<K, T> dictionary, K key)
        {
            T t;

            if (dictionary.TryGetValue(key, out t))
                return t;

            return default(T);
        }

        public static T GetOrDefault<K, T>(this Dictionary<K, T> dictionary, K key, T defaultValue)
        {
            T t;

            if (dictionary.TryGetValue(key, out t))
                return t;

            return defaultValue;
        }
    }
}
