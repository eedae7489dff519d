/*
 * Builds the public ActivationInfo from raw license codes by asking the injected reader for the
 * activation IDs they contain.
 */
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Sentinel.Rms.Licenses;

namespace IXVARO.Licensing.Models
{
    internal class ActivationInfoFactory : IActivationInfoFactory
    {
        private readonly ILicenseCodeActivationIdReader LicenseCodeActivationIdReader;

        public ActivationInfoFactory(ILicenseCodeActivationIdReader licenseCodeActivationIdReader)
        {
            LicenseCodeActivationIdReader = licenseCodeActivationIdReader;
        }

        /// <summary>
        /// licenseKey is stored unchecked and may be null, as manual activation passes; parsing of
        /// licenseCodes is left entirely to the reader.
        /// </summary>
        public ActivationInfo CreateNew(string licenseKey, string licenseCodes)
        {
            return new ActivationInfo
            {
                LicenseKey = licenseKey,
                ActivationIds = LicenseCodeActivationIdReader.ReadActivationIds(licenseCodes)
            };
        }
    }
}
