using System.Linq;

namespace IXVARO.Eda.Licensing
{
    public static class LicenseManagerFactory
    {
        /// <summary>
        /// The factory that produces the client pipeline.
        /// </summary>
        private static readonly ClientFactory ClientFactory = new ClientFactory();

        /// <summary>
        /// Creates a licensing manager that connects to a specified location to authorize EDA licenses.
        /// </summary>
        /// <param name="clientTypes">Which type of clients to create.</param>
        /// <param name="configuration">The licensing configuration.</param>
        /// <returns>A licensing manager.</returns>
        public static IEdaLicenseManager CreateLicenseManager(LicensingClientTypes clientTypes, LicenseConfiguration configuration)
        {
            // The manager starts unconnected, so callers must call Connect before using the
            // license methods.
            return new CompositeLicenseManager(ClientFactory, clientTypes, configuration);
        }

        /// <summary>
        /// True if any enabled client accepts the configuration. With no client types enabled the
        /// pipeline is empty, so this returns false.
        /// </summary>
        public static bool IsValidConfiguration(LicensingClientTypes clientTypes, LicenseConfiguration configuration)
        {
             return ClientFactory.CreateClientPipeline(clientTypes, configuration).Any(client => client.IsValidConfiguration(configuration));
        }
    }
}
