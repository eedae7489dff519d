/*
 * Handles POST on api/jobs/relativity/ixvaro by mapping the body through ToApi into a
 * RelativityToIxvaroConfiguration, logging it and passing it to the injected queuer. A queued job
 * answers 201 Created. Every exception, including one from a null body, is logged and answered
 * with 400 without detail.
 */
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using VELMELIA.Logging;
using System;
using System.Diagnostics;
using System.Net;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs.RelativityToIxvaro
{
	[RoutePrefix("api/jobs/relativity/ixvaro")]
	public sealed class RelativityToIxvaroJobController : PortalController
	{
		private readonly IJobQueuer jobQueuer;

		public RelativityToIxvaroJobController(IJobQueuer jobQueuer)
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
				// This conversion is the only difference from the RelativityOne controller, which
				// calls ToRelOneApi on the same request type.
				RelativityToIxvaroConfiguration configuration = request.ToApi();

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
				// Executes whether the try returned 201 or the catch returned 400.
				Log.Debug($"RelativityToIxvaroJobController.BeginRelativityToIxvaroJob() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}
	}
}
