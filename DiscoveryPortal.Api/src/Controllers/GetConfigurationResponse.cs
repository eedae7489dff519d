/*
 * Response body for the review configuration endpoint: username and logged-in flag.
 */
namespace DiscoveryPortal.Api.Controllers
{
    public sealed record GetConfigurationResponse
    {
        public bool IsLoggedIn { get; init; }
        public string Username { get; init; }
    }
}
