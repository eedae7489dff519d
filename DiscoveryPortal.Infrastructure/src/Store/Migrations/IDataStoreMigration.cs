/*
 * Migration step for a particular data store type, with a check for whether it has already been
 * applied to a given store.
 */
namespace DiscoveryPortal.Infrastructure.Store.Migrations
{
    internal interface IDataStoreMigration<T> where T : IDataStore
    {
        bool HasRun(T dataStore);

        void Migrate(T dataStore);
    }
}
