/*
 * Supplies the feature-count threshold above which revocations are split per license string.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Deactivation;

internal class RevocationRequestSizeLimit : IRevocationRequestSizeLimit
{
    public int FeatureLimit => 15;
}
