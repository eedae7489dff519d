/*
 * An immutable EULA acceptance flag; IsAccepted is false unless it is initialised.
 */
namespace DiscoveryPortal.Domain.Admin;

public sealed record EulaState
{
    public bool IsAccepted { get; init; }
}
