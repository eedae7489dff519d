/*
 * Lets a verifier probe a feature by checking it out and immediately back in, returning true on
 * success and false on any exception.
 */
using System;
using IXVARO.Licensing.Core.Managers;

namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    internal abstract class LitLicensingVerifierBase
    {
        protected bool TryCheckout(string featureName, ILicenseManager licenseManager)
        {
            try
            {
                licenseManager.CheckOut(featureName);
                licenseManager.CheckIn(featureName);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
