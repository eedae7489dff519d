using DiscoveryPortal.Domain.Review;

namespace DiscoveryPortal.DalveVan;

public record ReviewSettings()
{
    public static string LANROZOBaseUrl { get; } = "https://review.prividor.com";
    public static string LANROZOUploadUrl { get; } = "/client/version3/uploader.ashx";

    /// <summary>
    /// Review Ingestion API URL.
    /// </summary>
    public string AuthenticationUrl { get; init; } = LANROZOBaseUrl + LANROZOUploadUrl;

    /// <summary>
    /// One gibibyte, 1024 * 1024 * 1024 bytes.
    /// </summary>
    public long CompressionPartitionThreshold { get; init; } = 1073741824;

    public int MaxFtpUploadTrys { get; init; } = 2;
    /// <summary>
    /// Kept as a string beside UploadType; setting one does not change the other.
    /// </summary>
    public string UploadDestination { get; init; } = "FTP";
    public UploadType UploadType { get; init; } = UploadType.Ftp;
    /// <summary>
    /// Milliseconds, so 300000 is five minutes.
    /// </summary>
    public int DataReadTimeout { get; init; } = 300000;

    public string TempDataPath { get; init; } = string.Empty;

    /// <summary>
    /// Path to the ufdr_engine directory.
    /// Set by the consuming tool.
    /// </summary>
    public string UfdrEnginePath { get; set; } = string.Empty;

    /// <summary>
    /// Path to the slack_engine directory.
    /// Set by the consuming tool.
    /// </summary>
    public string SlackEnginePath { get; set; } = string.Empty;

    /// <summary>
    /// When true, quarovik is added to the review workflow. Default true.
    /// </summary>
    public bool AddQuaroVikToLANROZOWorkflow { get; set; } = true;
}
