/*
 * Helpers on data store keys that check whether a key names a collection and derive an item key
 * inside that collection.
 */
using System;

namespace DiscoveryPortal.Infrastructure.Store
{
    internal static class Extensions
    {
        public static bool HasCollection(this IDataStoreKey key) => !string.IsNullOrEmpty(key.Collection);
        
        public static IDataStoreKey WithKey(this IDataStoreKey dataStoreKey, string key)
        {
            if (string.IsNullOrWhiteSpace(dataStoreKey.Collection))
                throw new ArgumentException("Only collection keys can be be used with WithKey", nameof(dataStoreKey));
            // The original Key is discarded, and only the collection carries over into the new
            // key.
            return GenericKey.InCollection(dataStoreKey.Collection, key);
        }
    }
}
