using System.Linq;

namespace DiscoveryPortal.Api.Licensing
{
    /// <summary>
    /// A response to a request to read or write the license configuration.
    /// </summary>
    public sealed record LicenseConfigurationResponse
    {
        /// <summary>
        /// The server name and port used for licensing. Format is the same as used by discovery.licensed.
        /// </summary>
        public string LicenseServer { get; set; }

        /// <summary>
        /// A message from a test of the given license server.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The status from a test of the given license server.
        /// </summary>
        public Domain.Licensing.LicenseStatus Status { get; private set; }

        /// <summary>
        /// Creates a new API object.
        /// </summary>
        /// <param name="configuration">The license configuration.</param>
        /// <param name="testResult">The test of the license server.</param>
        public static LicenseConfigurationResponse Create(
            Domain.Licensing.LicenseConfiguration configuration,
            Domain.Licensing.LicenseTestResult testResult)
        {
            // A null configuration becomes an empty server name, so the response never carries a
            // null LicenseServer.
            configuration ??= new Domain.Licensing.LicenseConfiguration()
            {
                LicenseServer = ""
            };

            // A null test result is reported as a Failure with "Not configured", so callers always
            // get a status and a message even when no test ran.
            testResult ??= new Domain.Licensing.LicenseTestResult()
            {
                Message = "Not configured",
                Status = Domain.Licensing.LicenseStatus.Failure
            };

            // Message and Status have private setters, so this method is the only way to set them
            // from outside the type.
            return new LicenseConfigurationResponse()
            {
                LicenseServer = configuration.LicenseServer,
                Status = testResult.Status,
                Message = testResult.Message,
            };
        }
    }
}
