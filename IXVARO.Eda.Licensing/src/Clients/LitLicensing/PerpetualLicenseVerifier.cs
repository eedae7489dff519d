/*
 * A license is perpetual when the manager has an IXVARO_MAINTENANCE feature. It is valid when that
 * feature's expiration is no earlier than the date IFileDateGet reports for the configured
 * validation executable.
 */
using System;
using IXVARO.Eda.Licensing.Util.File;
using IXVARO.Licensing.Core.Managers;

namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    internal class PerpetualLicenseVerifier : LitLicensingVerifierBase, IPerpetualLicenseVerifier
    {
        public PerpetualLicenseVerifier(IFileDateGet fileDateGet)
        {
            FileDateGet = fileDateGet ?? throw new ArgumentNullException(nameof(fileDateGet));
        }

        private const string FeatureName = "IXVARO_MAINTENANCE";
        private readonly IFileDateGet FileDateGet;

        public bool IsValid(ILicenseManager licenseManager, LicenseConfiguration licenseConfig)
        {
            try
            {
                if (!IsPerpetual(licenseManager))
                {
                    return false;
                }

                var feature = licenseManager.GetFeature(FeatureName);

                var fileDate = FileDateGet.GetDate(licenseConfig.SoftwareLicensingValidationExecutable);

                // Both sides are converted to UTC before the comparison, and an expiration equal
                // to the file date still passes. Any exception, such as one from reading the file
                // date, yields false.
                return feature.ExpirationDate.ToUniversalTime() >= fileDate.ToUniversalTime();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsPerpetual(ILicenseManager licenseManager)
        {
            return licenseManager.GetFeature(FeatureName) != null;
        }
    }
}
