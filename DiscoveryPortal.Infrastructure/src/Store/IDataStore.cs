/*
 * Contract for a keyed object store. Typed values are read, written, updated through a function
 * from the current value to the new one, deleted, or listed by collection name.
 */
using System;
using System.Collections.Generic;

namespace DiscoveryPortal.Infrastructure.Store
{
    internal interface IDataStore
    {
        void Delete(IDataStoreKey key);

        IReadOnlyCollection<KeyValuePair<IDataStoreKey, T>> GetCollection<T>(string collectionKey) where T : class;

        T Read<T>(IDataStoreKey key) where T : class;

        void Store<T>(IDataStoreKey key, T value) where T : class;

        void Update<T>(IDataStoreKey key, Func<T, T> updater) where T : class;
    }
}
