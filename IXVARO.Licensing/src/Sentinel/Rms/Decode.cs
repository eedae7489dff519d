/*
 * Two parallel contracts that turn a license string into RmsLicenseStringInfo, one named as a
 * parse and one as a decode.
 */
namespace IXVARO.Licensing.Sentinel.Rms
{
    internal interface IRmsDecode
    {
        DataObjects.Info.RmsLicenseStringInfo ParseLicenseString(string licenseString);
    }

    internal interface IRmsDecodeClient
    {
        DataObjects.Info.RmsLicenseStringInfo DecodeLicense(string licenseString);
    }
}
