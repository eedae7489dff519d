/*
 * A plain immutable key that pairs an optional collection name with an item key.
 */
namespace DiscoveryPortal.Infrastructure.Store
{
    internal class GenericKey : IDataStoreKey
    {
        public GenericKey(string collection, string key)
        {
            Collection = collection;
            Key = key;
        }

        public string Collection { get; }

        public string Key { get; }

        /// <summary>
        /// An empty key stands for the collection itself rather than an item in it.
        /// </summary>
        public static IDataStoreKey InCollection(string collection) => new GenericKey(collection, "");

        public static IDataStoreKey InCollection(string collection, string key) => new GenericKey(collection, key);

        /// <summary>
        /// A null collection makes HasCollection return false.
        /// </summary>
        public static IDataStoreKey WithKey(string key) => new GenericKey(null, key);
    }
}
