/*
 * Carries the product and file version strings returned by the version endpoint.
 */
namespace DiscoveryPortal.Api.Admin;

public sealed class VersionResponse
{
  public string Version { get; init; }
  public string FileVersion { get; init; }
}
