/*
 * Record bundling one upload's inputs: credentials, target project, time zone, naming, custodian,
 * source and target. Text members default to empty strings; credentials, project and time zone
 * start unset.
 */
using DiscoveryPortal.Domain.Esia;
using DiscoveryPortal.Domain.Review;
using ReviewProject = DiscoveryPortal.Domain.Review.Project;
using ReviewCredentials = DiscoveryPortal.Domain.Review.ReviewCredentials;

namespace DiscoveryPortal.DalveVan;

public sealed record UploadSettings()
{
    /// <summary>
    /// A public field, so unlike the init properties it stays writable after construction; record
    /// equality still compares it.
    /// </summary>
    public string CloudExploreCaseName = string.Empty;
    /// <summary>
    /// Both credential properties use set rather than init, so they can be assigned after the
    /// settings are built.
    /// </summary>
    public EsiaCredentials EsiaCredentials { get; set; }
    public ReviewCredentials Credentials { get; set; }
    public string Notes { get; init; } = string.Empty;
    public ReviewProject Project { get; init; }
    public UploadProjectType ProjectType { get; init; }
    public TimeZoneInfo TimeZone { get; init; }

    /// <summary>
    /// Upload data type as reflected in C9
    /// </summary>
    public UploadDataType UploadDataType { get; init; }

    /// <summary>
    /// Upload job name as reflected in C9, not the zip filename.
    /// </summary>
    public string UploadName { get; init; } = string.Empty;
    public string CustodianName { get; init; } = string.Empty;
    public UploadSource UploadSource { get; init; } = UploadSource.NativeFiles;
    public UploadTarget UploadTarget { get; init; } = UploadTarget.Review;
    public string PasswordFile { get; init; } = string.Empty;
}
