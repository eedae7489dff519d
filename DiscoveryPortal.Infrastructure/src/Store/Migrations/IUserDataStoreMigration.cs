namespace DiscoveryPortal.Infrastructure.Store.Migrations
{
    /// <summary>
    /// Ties the migration contract to the current user's store type.
    /// </summary>
    internal interface IUserDataStoreMigration : IDataStoreMigration<IUserDataStore>
    {
    }
}
