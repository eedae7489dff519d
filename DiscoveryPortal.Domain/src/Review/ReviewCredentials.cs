/*
 * Review credentials: an access token with its username.
 */
namespace DiscoveryPortal.Domain.Review;

public sealed record ReviewCredentials : Credentials
{
    public string AccessToken { get; init; }

    public string Username { get; init; }
}
