/*
 * Immutable settings record with one DevMode flag, set only during initialization.
 */
namespace DiscoveryPortal.Api.Infrastructure;

public sealed record PortalApplicationConfiguration
{
    public bool DevMode { get; init; }
}
