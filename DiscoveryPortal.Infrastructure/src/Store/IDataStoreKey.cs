/*
 * Identifies a stored entry by a collection name and a key within it. The collection may be null.
 */
namespace DiscoveryPortal.Infrastructure.Store
{
    internal interface IDataStoreKey
    {
        string Collection { get; }

        string Key { get; }
    }
}
