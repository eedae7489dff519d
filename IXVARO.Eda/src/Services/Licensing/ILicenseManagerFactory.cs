/*
 * Builds an IEdaLicenseManager from license clients and a configuration, and checks whether a
 * given pair is valid.
 */
using IXVARO.Eda.Licensing;

namespace IXVARO.Eda.Services.Licensing
{
    public interface ILicenseManagerFactory
    {
        IEdaLicenseManager CreateLicenseManager(LicenseClients licenseClients, LicensingConfiguration licensingConfiguration);
        bool IsValidConfiguration(LicenseClients licenseClients, LicensingConfiguration licensingConfiguration);
    }
}
