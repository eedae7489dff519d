/*
 * Extends Credentials with four optional, init-only strings; any of them may be left null.
 */
namespace DiscoveryPortal.Domain.Esia;

public record EsiaCredentials : Credentials
{
    public string? Domain { get; init; }
    public string? Sid { get; init; }
    public string? Token { get; init; }
    public string? Username { get; init; }
}
