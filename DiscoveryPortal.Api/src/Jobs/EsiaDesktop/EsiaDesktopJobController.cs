/*
 * Accepts a POST to api/jobs/esia/desktop, converts the body into an EsiaDesktopConfiguration with
 * the injected TimeZoneManager, and hands it to the job queuer, answering 201 Created. Any
 * exception from mapping or queuing is logged and turned into a bare 400 Bad Request.
 */
using DiscoveryPortal.Jobs.EsiaDesktop;
using System;
using System.Net;
using System.Web.Http;
using VELMELIA.Logging;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.TimeZones;

namespace DiscoveryPortal.Api.Jobs.EsiaDesktop;

[RoutePrefix("api/jobs/esia/desktop")]
public class EsiaDesktopJobController : PortalController
{
	private readonly IJobQueuer jobQueuer;

	private readonly TimeZoneManager timeZoneManager;

	public EsiaDesktopJobController(IJobQueuer jobQueuer, TimeZoneManager timeZoneManager)
	{
		this.jobQueuer = jobQueuer;
		this.timeZoneManager = timeZoneManager;
	}

	[HttpPost]
	[Route("")]
	public IHttpActionResult BeginEsiaDesktopJob([FromBody] EsiaDesktopRequest request)
	{
		// The try covers both ToApi and Queue, so a request that fails to map never reaches the
		// queue.
		try
		{
			EsiaDesktopConfiguration configuration = request.ToApi(this.timeZoneManager);
			this.jobQueuer.Queue(configuration);
			return this.StatusCode(HttpStatusCode.Created);
		}
		catch (Exception ex)
		{
			Log.Error($"Failed to queue up FileSystem to ESIA Desktop job, error: {ex.ToLogMessage()}");
			return this.BadRequest();
		}
	}
}
