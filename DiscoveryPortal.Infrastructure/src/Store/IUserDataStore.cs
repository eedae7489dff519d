namespace DiscoveryPortal.Infrastructure.Store
{
    /// <summary>
    /// The current user's own store.
    /// </summary>
    internal interface IUserDataStore : IDataStore
    {
    }
}
