using System.Linq;

namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// True only when the key is present and its stored value is not null.
        /// </summary>
        public static bool ContainsKeyAndValueNotNull<TK, TV>(this Dictionary<TK, TV> dict, TK key)
        {
            return dict.TryGetValue(key, out var value) && value != null;
        }

        public static object GetValue<T, P>(this Dictionary<T, P> dict, T key, P defaultValue)
        {
            // A missing key, or one holding null, is stored with defaultValue, so the dictionary is
            // changed by this read.
            if (!dict.ContainsKeyAndValueNotNull(key))
            {
                dict[key] = defaultValue;
            }
            return dict[key];
        }

        public static void RemoveFromKeys(this IDictionary dict, IEnumerable keys)
        {
            foreach (var key in keys)
            {
                if (dict.Contains(key))
                {
                    dict.Remove(key);
                }
            }
        }

        public static void RemoveOutsideKeys(this IDictionary dict, IEnumerable keys)
        {
            // The set uses default equality, not the dictionary's comparer.
            var keep = new HashSet<object>(keys.Cast<object>());
            // The keys to remove are copied into a list first, because removing while enumerating
            // dict.Keys would break the enumeration.
            var outside = dict.Keys.Cast<object>().Where(k => !keep.Contains(k)).ToList();
            foreach (var key in outside)
            {
                dict.Remove(key);
            }
        }
    }
}
