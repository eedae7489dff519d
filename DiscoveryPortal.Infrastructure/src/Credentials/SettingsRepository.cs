/*
 * Stores settings as typed values in a data store, placing every key in the fixed "settings"
 * collection so callers pass only the bare key. Derived classes choose the store through the one
 * they pass to the constructor. Each method builds the collection key and delegates to the
 * matching IDataStore call.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Infrastructure.Store;

namespace DiscoveryPortal.Infrastructure.Credentials
{
    internal abstract class SettingsRepository : ISettingsRepository
    {
        private readonly IDataStore dataStore;

        public SettingsRepository(IDataStore dataStore)
        {
            this.dataStore = dataStore;
        }

        public T Get<T>(string key) where T : class
        {
            var dataStoreKey = GenericKey.InCollection("settings", key);

            return dataStore.Read<T>(dataStoreKey);
        }

        public void Set<T>(string key, T value) where T : class
        {
            var dataStoreKey = GenericKey.InCollection("settings", key);
            dataStore.Store(dataStoreKey, value);
        }

        public void Update<T>(string key, System.Func<T, T> updater) where T : class
        {
            var dataStoreKey = GenericKey.InCollection("settings", key);

            dataStore.Update(dataStoreKey, updater);
        }

        public void UpdateHostList(string key, IReadOnlyCollection<string> hostsList)
        {
            var dataStoreKey = GenericKey.InCollection("settings", key);

            // The updater ignores the current value and returns hostsList, so the stored list is
            // replaced whole rather than merged.
            dataStore.Update<IReadOnlyCollection<string>>(dataStoreKey, host => hostsList);
        }

        public void DeleteKey(string key)
        {
            var dataStoreKey = GenericKey.InCollection("settings", key);

            dataStore.Delete(dataStoreKey);
        }
    }
}
