namespace DiscoveryPortal.Infrastructure.Store.Migrations
{
    /// <summary>
    /// Ties the migration contract to the machine-wide store type.
    /// </summary>
    internal interface IMachineDataStoreMigration : IDataStoreMigration<IMachineDataStore>
    {
    }
}
