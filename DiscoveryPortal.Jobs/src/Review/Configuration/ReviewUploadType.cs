/*
 * Lists the kinds of review upload.
 */
namespace DiscoveryPortal.Jobs.Review.Configuration;

public enum ReviewUploadType
{
    Native,
    LoadReady,
    Explore,
    Esia,
    LoadReadyAutoProcessing,
    /// <summary>
    /// The explicit values skip 5 and 6; the five members above take 0 to 4 implicitly.
    /// </summary>
    QuaroVikLoadFile = 7,
    CloudConnector_M365 = 8,
    CloudConnector_Purview = 9
}
