/*
 * Credentials record holding a login name, password and server URL for Relativity.
 */
namespace DiscoveryPortal.Domain.Relativity
{
    public sealed record RelativityLoginCredentials : Credentials
    {
        public string Login { get; init; }
        
        public string Password { get; init; }
        
        public string Url { get; init; }
    }
}
