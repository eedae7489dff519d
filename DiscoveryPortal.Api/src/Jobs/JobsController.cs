/*
 * Exposes job control over HTTP under api/jobs, with each action delegating to the one JobManager
 * received through the constructor. Read actions take jobs from GetAllJobs and project them with
 * ApiJobDefinition.Create into response objects. Command actions call a single manager operation
 * and reply with a bare status code. Every action runs inside a try block that logs the exception
 * through Log.Error and answers 500.
 */
using System;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Logging;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace DiscoveryPortal.Api.Jobs;

[RoutePrefix("api/jobs")]
public sealed class JobsController : PortalController
{
    public JobsController(JobManager jobsManager)
    {
        this.jobsManager = jobsManager;
    }

    [HttpDelete]
    [Route("{jobId}")]
    public IHttpActionResult ArchiveJob(string jobId)
    {
        try
        {
            // Only a parseable GUID reaches DeleteJob. Any other text, such as "abc", returns 400
            // without touching the manager, while a failure inside DeleteJob still yields 500.
            if (Guid.TryParse(jobId, out var guid))
                jobsManager.DeleteJob(guid);
            else
                return BadRequest();

            return Ok();
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to delete job {jobId}, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    [HttpPost]
    [Route("active/cancel")]
    public IHttpActionResult CancelActiveJobs()
    {
        try
        {
            // Active jobs are cancelled by shutting down the engine as a whole, so no job id is
            // involved.
            jobsManager.ShutdownEngine();
            return Ok();
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to retrieve active jobs, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    [HttpPut]
    [Route("{id}/cancel")]
    public IHttpActionResult CancelJob(Guid id)
    {
        try
        {
            jobsManager.CancelJob(id);
            // Replies 202 Accepted rather than 200; pause and resume use the same reply.
            return StatusCode(HttpStatusCode.Accepted);
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to retrieve active jobs, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    [HttpGet]
    [Route("active")]
    public IHttpActionResult GetActiveJobs()
    {
        try
        {
            // Keeps only jobs whose status is Running. For example, if three jobs exist and one is
            // running, the response lists one.
            var activeJobs =
                    jobsManager
                            .GetAllJobs()
                            .Where(j => j.Status == JobStatusEnum.Running)
                ;
            // The Where above is deferred, so ToList here enumerates it inside the try block. Any
            // failure while reading the manager's jobs is therefore logged and returned as 500.
            var response = new GetActiveJobsResponse
            {
                    Jobs = activeJobs.Select(ApiJobDefinition.Create).ToList(),
            };
            return Ok(response);
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to retrieve active jobs, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    /// <summary>
    /// Returns every job regardless of status, in the order GetAllJobs yields them.
    /// </summary>
    public IHttpActionResult GetJobs()
    {
        try
        {
            var allJobs = jobsManager.GetAllJobs();
            return Ok(new GetJobsResponse
            {
                    Jobs = allJobs.Select(ApiJobDefinition.Create).ToList(),
            });
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to retrieve jobs, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    [HttpPut]
    [Route("{id}/pause")]
    public IHttpActionResult PauseJob(Guid id)
    {
        try
        {
            jobsManager.PauseJob(id);
            return StatusCode(HttpStatusCode.Accepted);
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to retrieve active jobs, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    [HttpPut]
    [Route("{id}/resume")]
    public IHttpActionResult ResumeJob(Guid id)
    {
        try
        {
            jobsManager.ResumeJob(id);
            return StatusCode(HttpStatusCode.Accepted);
        }
        catch (Exception exception)
        {
            Log.Error($"Failed to retrieve active jobs, error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    [HttpGet]
    [Route("canCreateJob")]
    public IHttpActionResult CanCreateJob()
    {
        try
        {
            // The response's CanCreateJob defaults to true, but it is always overwritten here with
            // the manager's answer.
            return Ok(
                    new GetJobStoreAccessResponse
                    {
                            CanCreateJob = jobsManager.CanCreateJob(),
                            MachineStoreFilePath = jobsManager.MachineStoreFilePath,
                    }
            );
        }
        catch (Exception exception)
        {
            Log.Error($"CanCreateJob failed with error: {exception.ToLogMessage()}");
            return InternalServerError();
        }
    }

    /// <summary>
    /// Shared by all actions and set once in the constructor.
    /// </summary>
    private readonly JobManager jobsManager;
}
