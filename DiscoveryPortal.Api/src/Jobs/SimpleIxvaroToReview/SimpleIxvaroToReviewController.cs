/*
 * Accepts a Simple IXVARO to Review request, maps it through ToApi with the injected
 * TimeZoneManager, and queues the resulting configuration.
 */
using System;
using System.Net;
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.TimeZones;
using VELMELIA.Logging;

namespace DiscoveryPortal.Api.Jobs.SimpleIxvaroToReview;

[RoutePrefix("api/jobs/ixvaro/review")]
public sealed class SimpleIxvaroToReviewController : PortalController
{
    public SimpleIxvaroToReviewController(
            TimeZoneManager timeZoneManager,
            IJobQueuer jobQueuer
    )
    {
        this.timeZoneManager = timeZoneManager;
        this.jobQueuer = jobQueuer;
    }

    [HttpPost]
    [Route("")]
    public IHttpActionResult BeginSimpleIxvaroToReviewJob(
            [FromBody] SimpleIxvaroToReviewRequest request
    )
    {
        try
        {
            // A null body makes this instance call throw, and the catch turns that into 400 like
            // any conversion or queueing error.
            var config = request.ToApi(timeZoneManager);
            jobQueuer.Queue(config);
            // 201 is returned once the job is queued, with no body or location.
            return StatusCode(HttpStatusCode.Created);
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to queue up Simple IXVARO to Review job, error: {exception.ToLogMessage()}");
            return BadRequest();
        }
    }

    private readonly IJobQueuer jobQueuer;
    private readonly TimeZoneManager timeZoneManager;
}
