/*
 * Builds licensing clients: a software client, a temporary client, or a collection of
 * IModernLicensingClient instances for the LicensingClientTypes flags passed in.
 */
using System.Collections.Generic;
using IXVARO.Eda.Licensing.Clients;
using IXVARO.Eda.Licensing.Clients.LitLicensing;
using IXVARO.Eda.Licensing.Clients.TemporaryLicensing;

namespace IXVARO.Eda.Licensing
{
    internal interface IClientFactory
    {
        ILitLicensingClient CreateLitLicensingClient(LicenseConfiguration configuration);

        ICollection<IModernLicensingClient> CreateClientPipeline(LicensingClientTypes clientTypes,
            LicenseConfiguration licenseConfiguration);

        ITemporaryLicensingClient CreateTemporaryLicensingClient(LicenseConfiguration configuration);
    }
}
