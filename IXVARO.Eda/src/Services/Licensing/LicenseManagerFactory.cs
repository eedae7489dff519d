/*
 * Adapts this layer's types to the static factory in IXVARO.Eda.Licensing. Each public method
 * converts the LicenseClients flags and the LicensingConfiguration, then forwards them to the
 * static method of the same name. LicensingService uses this class by default through
 * ILicenseManagerFactory, and its internal constructor accepts a different factory in its place.
 */
using System.Reflection;
using IXVARO.Eda.Licensing;

namespace IXVARO.Eda.Services.Licensing
{
    internal class LicenseManagerFactory : ILicenseManagerFactory
    {
        public IEdaLicenseManager CreateLicenseManager(LicenseClients licenseClients, LicensingConfiguration licensingConfiguration)
        {
            return IXVARO.Eda.Licensing.LicenseManagerFactory.CreateLicenseManager(GetLicensingClients(licenseClients), GetLicenseConfiguration(licensingConfiguration));
        }

        public bool IsValidConfiguration(LicenseClients licenseClients,
            LicensingConfiguration licensingConfiguration)
        {
            return IXVARO.Eda.Licensing.LicenseManagerFactory.IsValidConfiguration(GetLicensingClients(licenseClients), GetLicenseConfiguration(licensingConfiguration));
        }

        private static LicenseConfiguration GetLicenseConfiguration(LicensingConfiguration licensingConfiguration)
        {
            // Copies the server and serial across and sets the validation executable path from
            // Assembly.GetCallingAssembly().Location. A null configuration throws
            // NullReferenceException here.
            return new LicenseConfiguration
            {
                SoftwareLicensingServer = licensingConfiguration.LicenseServer,
                TemporarySerial = licensingConfiguration.TemporarySerial,
                SoftwareLicensingValidationExecutable = Assembly.GetCallingAssembly().Location
            };
        }

        private static LicensingClientTypes GetLicensingClients(LicenseClients clients)
        {
            // Starts from no flags and ORs in each recognized flag, dropping any other bits.
            // Example: Software|Temporary maps to Software|Temporary, and an empty value maps to
            // 0.
            var currentClients = (LicensingClientTypes)0;
            if (clients.HasFlag(LicenseClients.Software))
            {
                currentClients |= LicensingClientTypes.Software;
            }
            if (clients.HasFlag(LicenseClients.Temporary))
            {
                currentClients |= LicensingClientTypes.Temporary;
            }
            return currentClients;
        }
    }
}
