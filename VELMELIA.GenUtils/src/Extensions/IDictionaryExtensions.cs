/*
 * Copies every entry of one dictionary into another, and reads a value with a fallback when the
 * key is missing.
 */
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.GenUtils.Extensions
{
    public static class IDictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> source,
            IDictionary<TKey, TValue> second)
        {
            // Aggregate is used only to walk second; each Add throws on a key that is already in
            // source, and entries added before that point stay.
            second.Aggregate(source, (s, kvp) =>
            {
                s.Add(kvp);
                return s;
            });
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            TValue defaultValue = default(TValue))
        {
            TValue outputValue;
            return !dictionary.TryGetValue(key, out outputValue) ? defaultValue : outputValue;
        }
    }
}
