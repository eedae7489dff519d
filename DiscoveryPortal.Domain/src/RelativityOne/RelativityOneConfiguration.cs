/*
 * Credentials record for RelativityOne that combines login credentials with a staging URL, client
 * id and client secret; Credentials is a public field, so it can be reassigned after creation.
 */
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Domain.RelativityOne
{
    public sealed record RelativityOneConfiguration : Credentials
    {
        public RelativityLoginCredentials Credentials;

        public string StagingURL { get; init; }

        public string ClientId { get; init; }

        public string ClientSecret { get; init; }
    }
}
