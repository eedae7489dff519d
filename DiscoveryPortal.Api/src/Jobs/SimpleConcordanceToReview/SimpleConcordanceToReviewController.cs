/*
 * Accepts a Simple Concordance to Review request, converts it with the injected TimeZoneManager
 * and hands the result to IJobQueuer. Any exception from conversion or queueing is logged and
 * returned as 400 rather than 500. Success returns 201 with no body.
 */
using System;
using DiscoveryPortal.Api.Infrastructure;
using System.Net;
using System.Web.Http;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.TimeZones;
using VELMELIA.Logging;

namespace DiscoveryPortal.Api.Jobs.SimpleConcordanceToReview;

[RoutePrefix("api/jobs/concordance/review")]
public sealed class SimpleConcordanceToReviewController : PortalController
{
    public SimpleConcordanceToReviewController(
            IJobQueuer jobQueuer,
            TimeZoneManager timeZoneManager
    )
    {
        this.jobQueuer = jobQueuer;
        this.timeZoneManager = timeZoneManager;
    }

    [HttpPost]
    [Route("")]
    public IHttpActionResult BeginSimpleConcordanceToReviewJob([FromBody] SimpleConcordanceToReviewRequest request)
    {
        try
        {
            // Conversion runs before queueing, so a request that fails to convert is never queued.
            var configuration = request.ToApi(timeZoneManager);
            jobQueuer.Queue(configuration);
            return StatusCode(HttpStatusCode.Created);
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to queue Simple Concordance to Review job, error: {exception.ToLogMessage()}");
            return BadRequest();
        }
    }

    private readonly IJobQueuer jobQueuer;
    private readonly TimeZoneManager timeZoneManager;
}
