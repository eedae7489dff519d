namespace DiscoveryPortal.Infrastructure.Store
{
    /// <summary>
    /// Marks a key whose value SecureDataStore keeps protected for the current user.
    /// </summary>
    internal interface ISecureDataStoreKey : IDataStoreKey
    {
    }
}
