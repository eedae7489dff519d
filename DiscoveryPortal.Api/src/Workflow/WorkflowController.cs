/*
 * Answers a GET with a fixed list of source-to-target workflow pairs, each marked enabled and
 * wrapped in a response object. The list is rebuilt in code on every call rather than read from
 * configuration, so adding or disabling a workflow means editing this list.
 */
using System.Collections.Generic;
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;




namespace DiscoveryPortal.Api.Workflow
{
	[RoutePrefix("api/workflow")]
	public class WorkflowController : PortalController
	{
		[HttpGet]
		public IHttpActionResult GetEnabledWorkflows()
		{
            // Holds nine pairs, all enabled. A source can appear more than once, as Disk and
            // IXVARO do, and Structured maps to itself.
            var workflows = new List<WorkflowDefinition>
            {
                CreateWorkflowDefinition(SourceApplication.Disk, TargetApplication.IXVARO, true), 
                CreateWorkflowDefinition(SourceApplication.Disk, TargetApplication.S3, true),
                CreateWorkflowDefinition(SourceApplication.IXVARO, TargetApplication.Review, true),
                CreateWorkflowDefinition(SourceApplication.IXVARO, TargetApplication.Disk, true),
                CreateWorkflowDefinition(SourceApplication.Review, TargetApplication.IXVARO, true), 
                CreateWorkflowDefinition(SourceApplication.RipterProject, TargetApplication.IXVARO, true),
                CreateWorkflowDefinition(SourceApplication.Relativity, TargetApplication.Structured, true),
                CreateWorkflowDefinition(SourceApplication.Structured, TargetApplication.Structured, true),
                CreateWorkflowDefinition(SourceApplication.Nuix, TargetApplication.IXVARO, true),
            };

			var response = new GetWorkflowsResponse
			{
				Definitions = workflows
			};
			return Ok(response);
		}


		/// <summary>
		/// Builds one immutable definition from the given source, target and flag.
		/// </summary>
		private WorkflowDefinition CreateWorkflowDefinition(SourceApplication source, TargetApplication target,
			bool enabled)
		{
			return new WorkflowDefinition
			{
				Enabled = enabled,
				Source = source,
				Target = target
			};
		}
	}
}
