/*
 * Reports the earliest expiration date among the features an ILicenseManager holds.
 */
using System;
using IXVARO.Licensing.Core.Managers;

namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    internal interface ISubscriptionLicenseVerifier
    {
        DateTime GetNearestExpirationDate(ILicenseManager licenseManager);
    }
}
