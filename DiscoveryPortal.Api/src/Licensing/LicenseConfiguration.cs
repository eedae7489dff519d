using DiscoveryPortal.Domain.Licensing;

namespace DiscoveryPortal.Api.Licensing
{
    /// <summary>
    /// API object for license configuration.
    /// </summary>
    public record LicenseConfiguration
    {
        /// <summary>
        /// The server name and port to use for licensing. Format is the same as used by discovery.licensed.
        /// </summary>
        public string LicenseServer { get; set; }

        /// <summary>
        /// Converts a domain object from the licensing application logic to the API object.
        /// </summary>
        /// <param name="configuration">The domain object.</param>
        public static LicenseConfiguration Create(Domain.Licensing.LicenseConfiguration configuration)
        {
            return new LicenseConfiguration()
            {
                LicenseServer = configuration.LicenseServer
            };
        }

        /// <summary>
        /// Converts from the API object to the domain object from the licensing application logic.
        /// </summary>
        public Domain.Licensing.LicenseConfiguration ToDomain()
        {
            // Mirrors Create, so a round trip keeps LicenseServer unchanged.
            return new Domain.Licensing.LicenseConfiguration()
            {
                LicenseServer = this.LicenseServer
            };
        }

    }
}
