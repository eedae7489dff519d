using DiscoveryPortal.Domain.Licensing;

namespace DiscoveryPortal.Api.Licensing
{
    /// <summary>
    /// The result of testing a license server.
    /// </summary>
    public sealed record LicenseTestResult
    {
        /// <summary>
        /// The result of licensing operations.
        /// </summary>
        public Domain.Licensing.LicenseStatus Status { get; init; }
        /// <summary>
        /// A message to display to the user.
        /// </summary>
        public string Message { get; init; }

        /// <summary>
        /// Converts a domain object to an API object.
        /// </summary>
        /// <param name="testResult">The domain object.</param>
        /// <returns>The API object.</returns>
        internal static LicenseTestResult Create(Domain.Licensing.LicenseTestResult testResult)
        {
            // A null domain result maps to null instead of an empty object, so callers must check
            // for null.
            if (testResult != null)
            {
                return new LicenseTestResult()
                {
                    Message = testResult.Message,
                    Status = testResult.Status
                };
            }
            else
            {
                return null;
            }
        }
    }
}
