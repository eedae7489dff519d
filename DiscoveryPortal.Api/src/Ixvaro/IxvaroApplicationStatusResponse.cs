using System.Collections.Generic;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents a response to a call to get IXVARO's application status.
/// </summary>
internal sealed record IxvaroApplicationStatusResponse
{
    /// <summary>
    /// Gets whether or not IXVARO is properly configured for communication with the portal.
    /// </summary>
    public bool CanUseIxvaro { get; internal set; }

    /// <summary>
    /// Gets whether or not IXVARO has a saved configuration.
    /// </summary>
    public bool HasLocalConfiguration { get; init; }

    /// <summary>
    /// Gets whether or not IXVARO's connection information has been saved to the portal's database.
    /// </summary>
    public bool IsConfigured { get; init; }

    /// <summary>
    /// Gets whether or not IXVARO is installed.
    /// </summary>
    public bool IsInstalled { get; init; }

    /// <summary>
    /// Gets all the supported version of IXVARO.
    /// </summary>
    public IEnumerable<string> SupportedVersions { get; init; }

    /// <summary>
    /// Gets the currently installed version of IXVARO.
    /// </summary>
    public string CurrentVersion { get; init; }
}
