/*
 * Application settings for reaching the review service: the authentication URL, upload destination
 * and type, and the temp-data and engine paths.
 */
using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Domain.Review;

public class ReviewConnectionSettings : IApplicationSettings
{
    public string AuthenticationUrl { get; init; }

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool AddQuaroVikToLANROZOWorkflow { get; set; } = true;

    public string UploadDestination { get; set; }

    public UploadType? UploadType { get; init; }

    /// <summary>
    /// The three path settings default to an empty string rather than null.
    /// </summary>
    public string TempDataPath { get; init; } = string.Empty;

    public string UfdrEnginePath { get; set; } = string.Empty;

    public string SlackEnginePath { get; set; } = string.Empty;

}
