/*
 * Holds one time zone's id, display name and system-default flag for API output.
 */
namespace DiscoveryPortal.Api.TimeZone;

public sealed record ApiTimeZone
{
    public string Id { get; init; }
    public bool IsSystemDefault { get; init; }
    public string Name { get; init; }
}
