using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
    /// <summary>
    /// Useful extension methods on dictionary instances.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds a set of key value pairs.
        /// </summary>
        /// <typeparam name="TKey">The dictionary key</typeparam>
        /// <typeparam name="TValue">The dictionary value</typeparam>
        /// <param name="source">The source dictionary</param>
        /// <param name="second">The dictionary whose entries will be added to <paramref name="source"/></param>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> second)
        {
            // Fold each entry of the second dictionary into the source dictionary.
            second.Aggregate(source, (s, kvp) =>
                                     {
                                         // Add throws on a duplicate key, leaving source holding
                                         // only the entries added before it.
                                         s.Add(kvp);
                                         return s;
                                     });
        }
    }
}
