/*
 * Returns the earliest expiration among all the manager's features, ignoring DateTime.MinValue
 * entries. It throws InvalidOperationException when the manager has no features at all.
 */
using System;
using System.Linq;
using IXVARO.Licensing.Core.Managers;

namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    internal class SubscriptionLicenseVerifier : ISubscriptionLicenseVerifier
    {
        public DateTime GetNearestExpirationDate(ILicenseManager licenseManager)
        {
            var features = licenseManager.GetAllFeatures();
            if (!features.Any())
            {
                throw new InvalidOperationException("No licenses installed");
            }

            // If every feature has MinValue, Min over the empty sequence throws
            // InvalidOperationException, which Connect turns into CannotConnectException.
            var minDate = features.Where(m => m.ExpirationDate != DateTime.MinValue)
                .Select(m => m.ExpirationDate)
                .Min();

            return features.First(m => m.ExpirationDate.Equals(minDate)).ExpirationDate;
        }
    }
}
