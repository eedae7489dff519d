/*
 * Exposes POST endpoints under api/jobs/native that turn a posted job request into an upload
 * configuration and hand it to the injected IJobQueuer. Each action converts the request with its
 * own To...Api method and passes the shared TimeZoneManager so the posted time zone id can be
 * resolved. It then queues the result and answers 201 Created. Any exception raised while
 * converting or queuing, such as a null body or a missing file group, is logged and answered with
 * 400 Bad Request, so callers never see the exception details.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.TimeZones;
using VELMELIA.Logging;
using System;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs.Native
{
    [RoutePrefix("api/jobs/native")]
    public sealed class NativeJobController : PortalController
    {
        /// <summary>
        /// These are the group names the review endpoint looks for in FileGroups when it picks load
        /// file paths. A client must send them exactly, because the lookup uses ordinal string
        /// equality.
        /// </summary>
        private const string DefaultFileGroupName = "<DEFAULT>";
        private const string LoadFileGroupName = "<LOADFILE>";

        private readonly IJobQueuer jobQueuer;
        private readonly TimeZoneManager timeZoneManager;

        public NativeJobController(TimeZoneManager timeZoneManager, IJobQueuer jobQueuer)
        {
            this.timeZoneManager = timeZoneManager;
            this.jobQueuer = jobQueuer;
        }

        [HttpPost]
        [Route("cloudexplore")]
        public IHttpActionResult BeginNativeEsiToCloudExploreJob([FromBody] NativeToCloudExploreJobRequest request)
        {
            try
            {
                CloudExploreUploadConfiguration configuration = request.ToApi(timeZoneManager);
                jobQueuer.Queue(configuration);
                return StatusCode(HttpStatusCode.Created);
            }
            catch (Exception e)
            {
                // Caught exceptions are logged with ToLogMessage rather than rethrown, and the
                // client gets only an empty 400.
                Log.Error($"Failed to queue up Native to IXVARO Cloud job, error: {e.ToLogMessage()}");
                return BadRequest();
            }
        }

        [HttpPost]
        [Route("review")]
        public IHttpActionResult BeginNativeEsiToReviewJob([FromBody] NativeEsiToReviewJobRequest request)
        {
            try
            {
                // The upload type picks the conversion. Native and the default path each use their
                // own converter, while both self-service load file types share ToSelfServiceApi,
                // with paths taken from the file groups.
                switch (request.UploadType)
                {
                    case ReviewUploadType.Native:
                        NativeToReviewUploadConfiguration nativeConfiguration = request.ToNativeApi(timeZoneManager);
                        jobQueuer.Queue(nativeConfiguration);
                        break;
                    case ReviewUploadType.LoadReadyAutoProcessing:
                        // With a DAT file, its path is the first file of the <DEFAULT> group;
                        // without one, it is empty. First throws if the group is absent or has no
                        // files, and the catch turns that into a 400.
                        string autoProcessingDatPath = request.HasDatFile ? request.FileGroups.First(g => g.Name == DefaultFileGroupName).Files.First() : string.Empty;
                        // The image load file is taken from <DEFAULT> only when there is no DAT
                        // file. When both HasDatFile and HasImageLoadFile are true, the DAT comes
                        // from <DEFAULT> and the image file from <LOADFILE>.
                        string autoProcessingImageLoadFilePath = request.HasImageLoadFile
                            ? request.HasDatFile
                                ? request.FileGroups.First(g => g.Name == LoadFileGroupName).Files.First()
                                : request.FileGroups.First(g => g.Name == DefaultFileGroupName).Files.First()
                            : string.Empty;
                        SelfServiceLoadFileToReviewUploadConfiguration autoProcessingConfiguration = request.ToSelfServiceApi(timeZoneManager, autoProcessingDatPath, autoProcessingImageLoadFilePath);
                        jobQueuer.Queue(autoProcessingConfiguration);
                        break;
                    case ReviewUploadType.QuaroVikLoadFile:
                        // This is the same path selection as the auto-processing case, repeated
                        // for this upload type.
                        string quaroVikDatPath = request.HasDatFile ? request.FileGroups.First(g => g.Name == DefaultFileGroupName).Files.First() : string.Empty;
                        string quaroVikImageLoadFilePath = request.HasImageLoadFile
                            ? request.HasDatFile
                                ? request.FileGroups.First(g => g.Name == LoadFileGroupName).Files.First()
                                : request.FileGroups.First(g => g.Name == DefaultFileGroupName).Files.First()
                            : string.Empty;
                        SelfServiceLoadFileToReviewUploadConfiguration quaroVikConfiguration = request.ToSelfServiceApi(timeZoneManager, quaroVikDatPath, quaroVikImageLoadFilePath);
                        jobQueuer.Queue(quaroVikConfiguration);
                        break;
                    // Any other upload type is queued as a plain load file job.
                    default:
                        LoadFileToReviewUploadConfiguration configuration = request.ToLoadFileApi(timeZoneManager);
                        jobQueuer.Queue(configuration);
                        break;
                }
                return StatusCode(HttpStatusCode.Created);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to queue up Native to Review job, error: {e.ToLogMessage()}");
                return BadRequest();
            }
        }

        [HttpPost]
        [Route("cloudConnector")]
        public IHttpActionResult BeginCloudConnectorToReviewJob([FromBody] CloudConnectorToReviewJobRequest request)
        {
            try
            {
                // Either branch converts with ToCloudConnectorApi and queues the result, so M365
                // and other types take the same path here.
                if (request.UploadType == ReviewUploadType.CloudConnector_M365)
                {
                    CloudToReviewUploadConfiguration SearchConfiguration = request.ToCloudConnectorApi(timeZoneManager);
                    jobQueuer.Queue(SearchConfiguration);
                }
                else
                {
                    CloudToReviewUploadConfiguration configuration = request.ToCloudConnectorApi(timeZoneManager);
                    jobQueuer.Queue(configuration);
                }
                

                return StatusCode(HttpStatusCode.Created);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to queue up Cloud Connector to Review job, error: {e.ToLogMessage()}");
                return BadRequest();
            }
        }

        [HttpPost]
        [Route("purview")]
        public IHttpActionResult BeginPurviewToReviewJob([FromBody] PurviewToReviewJobRequest request)
        {
            try
            {
                // As above, the Purview type and any other type are converted and queued alike.
                if (request.UploadType == ReviewUploadType.CloudConnector_Purview)
                {
                    PurviewToReviewUploadConfiguration SearchConfiguration = request.ToCloudConnectorApi(timeZoneManager);
                    jobQueuer.Queue(SearchConfiguration);
                }
                else
                {
                    PurviewToReviewUploadConfiguration configuration = request.ToCloudConnectorApi(timeZoneManager);
                    jobQueuer.Queue(configuration);
                }


                return StatusCode(HttpStatusCode.Created);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to queue up Cloud Connector to Review job, error: {e.ToLogMessage()}");
                return BadRequest();
            }
        }
    }
}
