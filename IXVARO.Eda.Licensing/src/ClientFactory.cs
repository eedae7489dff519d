/*
 * Builds the ordered list of licensing clients that a flags value asks for, each made from the
 * same configuration by the client's static Create method. Temporary is added before Software, so
 * Connect in CompositeLicenseManager, which tries clients in list order, attempts the temporary
 * client first.
 */
using IXVARO.Eda.Licensing.Clients;
using IXVARO.Eda.Licensing.Clients.LitLicensing;
using IXVARO.Eda.Licensing.Clients.TemporaryLicensing;
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing
{
    internal class ClientFactory : IClientFactory
    {
        public ICollection<IModernLicensingClient> CreateClientPipeline(LicensingClientTypes clientTypes,
                                                                        LicenseConfiguration licenseConfiguration)
        {
            List<IModernLicensingClient> clients = new List<IModernLicensingClient>();

            // Flags are tested separately, so a combined value yields both clients. With neither
            // flag set the list comes back empty, and Connect turns that into
            // CannotConnectException.
            if (clientTypes.HasFlag(LicensingClientTypes.Temporary))
            {
                clients.Add(CreateTemporaryLicensingClient(licenseConfiguration));
            }

            if (clientTypes.HasFlag(LicensingClientTypes.Software))
            {
                clients.Add(CreateLitLicensingClient(licenseConfiguration));
            }

            return clients;
        }

        public ILitLicensingClient CreateLitLicensingClient(LicenseConfiguration configuration)
        {
            return LitLicensingClient.Create(configuration);
        }

        public ITemporaryLicensingClient CreateTemporaryLicensingClient(LicenseConfiguration configuration)
        {
            return TemporaryLicensingClient.Create(configuration);
        }
    }
}
