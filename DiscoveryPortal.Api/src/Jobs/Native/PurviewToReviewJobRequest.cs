/*
 * Collects what is needed to upload a Purview export into a review project, then converts it into
 * the upload configuration used by the cloud connector API. Only the project and the time zone are
 * transformed during conversion. Every other value is assigned by name to the matching
 * configuration property.
 */
using DiscoveryPortal.Api.Controllers;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs;
using DiscoveryPortal.Jobs.Review;
using DiscoveryPortal.Jobs.Review.Configuration;
using Newtonsoft.Json;
using System;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs.Native;

public sealed record PurviewToReviewJobRequest
{
    public required ReviewProject Project { get; init; }
    /// <summary>
    /// Holds a time zone identifier, not a resolved zone; it is turned into one only during
    /// conversion.
    /// </summary>
    public required string TimeZone { get; init; }
    public required string UploadName { get; init; }
    public required string CustodianName { get; init; }
    public required string PurviewCaseName { get; init; }
    public required string PurviewCaseId { get; init; }
    public required string PurviewExportName { get; init; }
    public required string PurviewExportId { get; init; }
    public required ReviewUploadType UploadType { get; init; }
    public required string PasswordFile { get; init; }
    public required string CloudConnectorName { get; init; }

    /// <summary>
    /// The caller supplies the TimeZoneManager, whose GetTimeZoneFromId resolves the TimeZone
    /// identifier. Project.ToApi produces the API form of the project, and the remaining strings
    /// and UploadType are assigned as they are.
    /// </summary>
    public PurviewToReviewUploadConfiguration ToCloudConnectorApi( TimeZoneManager timeZoneManager  )
    {
        PurviewToReviewUploadConfiguration result = new()
        {
            Project = Project.ToApi(),
            UploadName = UploadName,
            TimeZone = timeZoneManager.GetTimeZoneFromId( TimeZone ),
            UploadType = UploadType,
            PasswordFile = PasswordFile,
            PurviewCaseName = PurviewCaseName,
            PurviewCaseId = PurviewCaseId,
            PurviewExportName = PurviewExportName,
            PurviewExportId = PurviewExportId,
            CustodianName = CustodianName,
            CloudConnectorName = CloudConnectorName,
        };

        return result;
    }
}
