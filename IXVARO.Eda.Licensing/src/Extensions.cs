/*
 * Adds a dictionary lookup that returns a caller-supplied fallback instead of throwing when the
 * key is absent.
 */
using IXVARO.Eda.Licensing.Clients.SuperPro;
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing
{
    internal static class Extensions {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;

            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
