/*
 * Licensing storage and lookup: saving and testing the configuration, the enabled workflow
 * features, and license status for a source and target application pair.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.Licensing;

public interface ILicensingRepository
{
    LicenseConfiguration GetConfiguration();

    IReadOnlyCollection<WorkflowFeature> GetEnabledWorkflowFeatures();

    LicenseTestResult GetLicenseStatus(SourceApplication source, TargetApplication target);

    void SaveConfiguration(LicenseConfiguration configuration);

    LicenseTestResult TestConfiguration(LicenseConfiguration configuration);
}
