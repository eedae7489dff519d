/*
 * Reads and writes one configuration record per case in the machine data store, all within a
 * single collection and keyed by the case ID's string form, and logs how long each call took.
 * Storing merges into any record already present instead of replacing it, so only the case name
 * and configuration path change and the record's other fields survive.
 */
using System.Diagnostics;
using DiscoveryPortal.Infrastructure.Store;
using VELMELIA.Logging;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Infrastructure.Ixvaro;

internal class IxvaroConfigurationRepository
{
    private static readonly IDataStoreKey CaseConfigurationKey = GenericKey.InCollection("ixvaroCaseConfiguration");
    private readonly IDataStore dataStore;

    public IxvaroConfigurationRepository(IMachineDataStore dataStore)
    {
        this.dataStore = dataStore;
    }

    public IxvaroCaseConfiguration GetCaseConfiguration(IxvaroCaseId ixvaroCaseId)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            // The case ID's string form is the key, so two IDs that format the same would share a
            // record.
            var key = CaseConfigurationKey.WithKey($"{ixvaroCaseId}");
            return dataStore.Read<IxvaroCaseConfiguration>(key);
        }
        finally
        {
            // Runs in finally, so the timing is logged even when the read throws.
            Log.Debug($"IxvaroConfigurationRepository.GetCaseConfiguration() completed for IXVARO case ID '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    public void StoreCaseConfiguration(IxvaroCaseId ixvaroCaseId, IxvaroCaseConfiguration caseConfiguration)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var key = CaseConfigurationKey.WithKey($"{ixvaroCaseId}");
            var existing = dataStore.Read<IxvaroCaseConfiguration>(key);
            // With no record yet, the whole incoming configuration is written as is.
            if (existing is null)
                dataStore.Store(key, caseConfiguration);
            else
                // we need to update or we wipe out the flags for which tenants have been migrated
                dataStore.Update<IxvaroCaseConfiguration>(key, config => config with { CaseName = caseConfiguration.CaseName, CaseConfigurationPath = caseConfiguration.CaseConfigurationPath });
        }
        finally
        {
            Log.Debug($"IxvaroConfigurationRepository.StoreCaseConfiguration() completed for IXVARO case ID '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }
}
