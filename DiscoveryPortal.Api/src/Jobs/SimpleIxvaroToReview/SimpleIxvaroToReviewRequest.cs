/*
 * Carries the fields posted for a Simple IXVARO to Review job and builds the configuration object
 * that the job queue receives.
 */
using DiscoveryPortal.Api.Controllers;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Jobs.Review;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.Domain.TimeZones;


namespace DiscoveryPortal.Api.Jobs.SimpleIxvaroToReview;

public sealed record SimpleIxvaroToReviewRequest
{
    public string ExportDirectory { get; init; }

    public string Notes { get; init; }

    public ReviewProject Project { get; init; }

    public int? ProjectId { get; init; }

    public string TimeZone { get; init; }

    public string UploadName { get; init; }

    /// <summary>
    /// Resolves TimeZone by id through the manager and fixes the upload type to LoadReady. It wraps
    /// ExportDirectory as one native group, named by DirectoryPath's Name for that path, whose only
    /// directory is that same path.
    /// </summary>
    internal SimpleIxvaroToReviewConfiguration ToApi(TimeZoneManager timeZoneManager)
    {
        return new SimpleIxvaroToReviewConfiguration
        {
                Notes = Notes,
                Project = Project.ToApi(),
                TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
                UploadType = ReviewUploadType.LoadReady,
                UploadName = UploadName,
                NativeGroups =
                [
                        new(
                                new DirectoryPath(ExportDirectory).Name,
                                [new NativeDirectory(ExportDirectory)]
                        ),
                ],
        };
    }
}
