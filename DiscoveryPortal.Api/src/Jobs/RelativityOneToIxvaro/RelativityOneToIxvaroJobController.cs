/*
 * Accepts a POST to api/jobs/relativityOne/ixvaro, converts the body with ToRelOneApi, logs the
 * resulting configuration and hands it to the injected job queuer. Success returns 201 Created.
 * Any exception from conversion, logging or queuing is logged and returned as a bare 400.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Api.Jobs.RelativityToIxvaro;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Logging;
using System;
using System.Diagnostics;
using System.Net;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs.RelativityOneToIxvaro
{
	[RoutePrefix("api/jobs/relativityOne/ixvaro")]
	public sealed class RelativityOneToIxvaroJobController : PortalController
	{
		private readonly IJobQueuer jobQueuer;

		public RelativityOneToIxvaroJobController(IJobQueuer jobQueuer)
		{
			this.jobQueuer = jobQueuer;
		}

		[HttpPost]
		[Route("")]
		public IHttpActionResult BeginRelativityToIxvaroJob([FromBody] RelativityToIxvaroJobRequest request)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// A missing body leaves request null, so this call throws and the catch turns it
				// into 400.
				var configuration = request.ToRelOneApi();

				Log.Info(configuration.ToString());

				jobQueuer.Queue(configuration);

				return StatusCode(HttpStatusCode.Created);
			}
			catch (Exception ex)
			{
				Log.Error($"Failed to queue up Relativity to IXVARO job, error: {ex.ToLogMessage()}");
				return BadRequest();
			}
			finally
			{
				// Runs after either return, so the timing covers failed requests too.
				Log.Debug($"RelativityOneToIxvaroJobController.BeginRelativityToIxvaroJob() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}
	}
}
