namespace DiscoveryPortal.Api.Licensing
{
    /// <summary>
    /// Does the same copy as LicenseConfiguration.Create, so both must change together when a field
    /// is added.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts a license configuration domain object to the API object.
        /// </summary>
        public static LicenseConfiguration ToApi(this Domain.Licensing.LicenseConfiguration configuration)
        {
            return new LicenseConfiguration
            {
                LicenseServer = configuration.LicenseServer
            };
        }
    }
}
