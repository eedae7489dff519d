/*
 * Tells whether a license manager holds a perpetual license, and whether that license is valid for
 * a given configuration.
 */
using IXVARO.Licensing.Core.Managers;

namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    internal interface IPerpetualLicenseVerifier
    {
        bool IsPerpetual(ILicenseManager licenseManager);
        bool IsValid(ILicenseManager licenseManager, LicenseConfiguration licenseConfig);
    }
}
