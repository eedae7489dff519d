/*
 * Exposes a single read-only integer limit named FeatureLimit.
 */
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.Deactivation
{
    internal interface IRevocationRequestSizeLimit
    {
        int FeatureLimit { get; }

    }
}
