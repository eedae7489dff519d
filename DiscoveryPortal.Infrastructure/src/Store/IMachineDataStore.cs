namespace DiscoveryPortal.Infrastructure.Store
{
    /// <summary>
    /// The machine-wide store (one file for every user of the machine).
    /// </summary>
    internal interface IMachineDataStore : IDataStore
    {
    }
}
