/*
 * Decodes one license string into RmsLicenseStringInfo by handing it to IRmsDecode.
 */
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms
{
    internal class RmsDecodeClient : IRmsDecodeClient
    {
        private readonly IRmsDecode RmsDecode;

        public RmsDecodeClient(IRmsDecode rmsDecode)
        {
            RmsDecode = rmsDecode;
        }

        public RmsLicenseStringInfo DecodeLicense(string licenseString)
        {
            // Surrounding whitespace, such as a trailing newline from a file, is trimmed first,
            // and a null string throws here.
            return RmsDecode.ParseLicenseString(licenseString.Trim());
        }
    }
}
