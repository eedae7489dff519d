/*
 * Public feature list contract extending IFeatureList with a settable license server name.
 */
using IXVARO.Licensing.Core.Features;

namespace IXVARO.Licensing.Sentinel.Rms.Feature
{
    public interface IRmsFeatureLister : IFeatureList
    {
        string LicenseServer { get; set; }
    }
}
