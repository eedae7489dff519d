/*
 * Holds a request to upload a cloud connector collection into a review project, and turns it into
 * the upload configuration used downstream. Callers set the init-only properties;
 * ToCloudConnectorApi then copies them across, converting the project with ToApi and resolving the
 * time zone id through the given TimeZoneManager.
 */
using DiscoveryPortal.Api.Controllers;
using System;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.Domain.TimeZones;

namespace DiscoveryPortal.Api.Jobs.Native
{
    public sealed record CloudConnectorToReviewJobRequest
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings, so these properties start out
        /// null until an object initializer sets them.
        /// </summary>
        public ReviewProject Project { get; init; } = null!;
        public string TimeZone { get; init; } = null!;
        public string UploadName { get; init; } = null!;
        public string CustodianName { get; init; } = null!;
        public ReviewUploadType UploadType { get; init; }

        public CollectionOptions CollectionOptions { get; init; } = null!;

        public custodianNamingOptions CustodianNamingOptions { get; init; }

        /// <summary>
        /// Both filter bounds are optional, and a null passes through to the configuration
        /// unchanged.
        /// </summary>
        public DateTime? FilterStartDate { get; init; }

        public DateTime? FilterEndDate { get; init; }

        public M365Account EmailAccount { get; init; } = null!;

        public string PasswordFile { get; init; } = null!;
        public string CloudConnectorName { get; init; } = null!;


        /// <summary>
        /// Apart from Project and TimeZone, every value is copied as is.
        /// </summary>
        public CloudToReviewUploadConfiguration ToCloudConnectorApi(TimeZoneManager timeZoneManager)
        {
            return new CloudToReviewUploadConfiguration()
            {
                Project = Project.ToApi(),
                UploadName = UploadName,
                TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
                UploadType = UploadType,
                PasswordFile = PasswordFile,
                CollectionOptions = CollectionOptions,
                EmailAccount = EmailAccount,

                FilterStartDate = FilterStartDate,
                FilterEndDate = FilterEndDate,

                CustodianNamingOption = CustodianNamingOptions,
                CustodianName = CustodianName,

                CloudConnectorName = CloudConnectorName
            };
        }
    }
}
