/*
 * Response body reporting only whether the EULA has been accepted.
 */
namespace DiscoveryPortal.Api.Admin;

public sealed record GetEulaResponse
{
  public bool IsAccepted { get; init; }
}
