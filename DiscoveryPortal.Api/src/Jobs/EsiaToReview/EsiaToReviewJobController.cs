/*
 * Accepts a POST to api/jobs/esia/review, converts the body into an EsiaToReviewConfiguration with
 * the injected TimeZoneManager, and hands it to the job queuer, answering 201 Created. Any
 * exception from mapping or queuing is logged and turned into a bare 400 Bad Request.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.EsiaToReview;
using System;
using System.Net;
using System.Web.Http;
using VELMELIA.Logging;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Api.Controllers;

namespace DiscoveryPortal.Api.Jobs.EsiaToReview;

[RoutePrefix("api/jobs/esia/review")]
public class EsiaToReviewJobController : PortalController
{
	private readonly IJobQueuer jobQueuer;

	private readonly TimeZoneManager timeZoneManager;

	public EsiaToReviewJobController(IJobQueuer jobQueuer, TimeZoneManager timeZoneManager)
	{
		this.jobQueuer = jobQueuer;
		this.timeZoneManager = timeZoneManager;
	}

	[HttpPost]
	[Route("")]
	public IHttpActionResult BeginEsiaToReviewJob([FromBody] EsiaToReviewRequest request)
	{
		// The try covers both ToApi and Queue, so a request that fails to map never reaches the
		// queue.
		try
		{
			EsiaToReviewConfiguration configuration = request.ToApi(this.timeZoneManager);
			this.jobQueuer.Queue(configuration);
			return this.StatusCode(HttpStatusCode.Created);
		}
		catch (Exception ex)
		{
			Log.Error($"Failed to queue up ESIA to Review job, error: {ex.ToLogMessage()}");
			return this.BadRequest();
		}
	}
}
