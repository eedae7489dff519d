/*
 * Activates a license key online: the EID activator exchanges the key for a license code, the code
 * is stored on the license server, and the key and code become an ActivationInfo.
 */
using System;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Sentinel.Ems.Activation;
using IXVARO.Licensing.Sentinel.Rms.Activations;

namespace IXVARO.Licensing.Models
{
    internal class OnlineActivationModel : IOnlineActivationModel
    {
        private readonly IActivationInfoFactory ActivationInfoFactory;
        private readonly ILicenseCodePersister LicenseCodePersister;
        private readonly IOnlineEidActivator LicenseKeyActivator;

        public OnlineActivationModel(IOnlineEidActivator licenseKeyActivator,
            ILicenseCodePersister licenseCodePersister,
            IActivationInfoFactory activationInfoFactory)
        {
            LicenseKeyActivator = licenseKeyActivator;
            LicenseCodePersister = licenseCodePersister;
            ActivationInfoFactory = activationInfoFactory;
        }

        public ActivationInfo Activate(string licenseServer, string licenseKey)
        {
            // Rejected before any remote call, so a null key never reaches the activator.
            if (licenseKey == null)
            {
                throw new ArgumentNullException(nameof(licenseKey));
            }
            var licenseCode = LicenseKeyActivator.ActivateEid(licenseKey);
            // Storage comes before building the result, so an ActivationInfo is returned only when
            // storing the code did not throw.
            LicenseCodePersister.AddLicenseCode(licenseServer, licenseCode);
            return ActivationInfoFactory.CreateNew(licenseKey, licenseCode);
        }
    }
}
