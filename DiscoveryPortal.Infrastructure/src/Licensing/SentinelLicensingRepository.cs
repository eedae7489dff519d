/*
 * Keeps the license-server configuration as a single value record in the machine data store and
 * checks it against the server through the licensing framework. A check connects to the configured
 * server and looks up a feature by name. Missing configuration becomes NotConfigured, and any
 * exception, including a missing or zero-seat feature, becomes Failure with the exception's
 * message. The portal license is tested under the current feature name first and, if that is not
 * Valid, under the old name.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Infrastructure.Store;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Logging;
using DiscoveryPortal.Domain.Licensing;
using IXVARO.Licensing.Core;

namespace DiscoveryPortal.Infrastructure.Licensing;

internal class SentinelLicensingRepository : ILicensingRepository
{
    /// <summary>
    /// One fixed key, so the machine holds a single license configuration.
    /// </summary>
    private static readonly IDataStoreKey dataStoreKey = GenericKey.WithKey("sentinelLicenseConfiguration");
    private readonly IDataStore dataStore;

    public SentinelLicensingRepository(IMachineDataStore dataStore)
    {
        this.dataStore = dataStore;
    }

    public LicenseConfiguration? GetConfiguration()
    {
        var record = dataStore.Read<ValueRecord<LicenseConfiguration>>(dataStoreKey);

        // Null when nothing has been saved.
        return record?.Value;
    }

    public IReadOnlyCollection<WorkflowFeature> GetEnabledWorkflowFeatures()
    {
        var features = new List<WorkflowFeature>();
        var configuration = GetConfiguration();

        // Check data wrangler
        var dataWranglerResult =
            TestConfiguration(configuration, RunTimeLicenseManager.DataWranglerFeatureName);
        // Only the Wrangler feature is tested, so the list holds at most one entry.
        if (dataWranglerResult.CanUse) features.Add(WorkflowFeature.Wrangler);

        return features;
    }

    public LicenseTestResult GetLicenseStatus(SourceApplication source, TargetApplication target)
    {
        var configuration = GetConfiguration();

        return TestConfiguration(configuration);
    }

    public void SaveConfiguration(LicenseConfiguration configuration)
    {
        dataStore.Store(dataStoreKey, ValueRecord.New(configuration));
    }

    public LicenseTestResult TestConfiguration(LicenseConfiguration? configuration)
    {
        // Test current license
        var result =
            TestConfiguration(configuration, RunTimeLicenseManager.LicenseFeatureName);
        
        // Any status other than Valid, NotConfigured included, triggers the second test, and that
        // result is returned even if it also fails; a null configuration gives NotConfigured both
        // times.
        if (result.Status != LicenseStatus.Valid)
        {
            // Test old license
            result =
                TestConfiguration(configuration, RunTimeLicenseManager.LicenseFeatureName_Old);
        }

        return result;
    }

    /// <summary>
    /// Throws rather than returning a status so that TestConfiguration's catch turns a missing or
    /// zero-seat feature into Failure with the message "No license present".
    /// </summary>
    private LicenseStatus GetLicenseStatus(FeatureInfo? feature)
    {
        // A null feature makes the lifted comparison false, so it reaches the throw just like a
        // zero total.
        if (feature?.TotalLicences > 0)
            return LicenseStatus.Valid;
        else
            throw new Exception("No license present");
    }
    private LicenseTestResult TestConfiguration(LicenseConfiguration? configuration, string featureName)
    {
        try
        {
            if (configuration is null)
                return new LicenseTestResult
                {
                    Status = LicenseStatus.NotConfigured,
                    Message = "Licensing not configured"
                };

            // Connects to the configured server before every lookup.
            LicensingFramework.ConnectToServer(configuration.LicenseServer);
            var feature = LicensingFramework.ActiveLicenseManager.GetFeature(featureName);

            return new LicenseTestResult
            {
                Status = GetLicenseStatus(feature)
            };
        }
        catch (Exception e)
        {
            Log.Error($"Failed to connect to license server, error: ${e.ToLogMessage()}");

            return new LicenseTestResult
            {
                Message = e.Message,
                Status = LicenseStatus.Failure
            };
        }
    }
}
