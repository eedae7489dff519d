/*
 * Immutable response shapes for the workflow list. Their init-only properties are set once in
 * object initializers, and Web API's formatter writes them with camel-case names.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.Jobs;




namespace DiscoveryPortal.Api.Workflow
{
    public sealed record GetWorkflowsResponse
    {
        public IReadOnlyCollection<WorkflowDefinition> Definitions { get; init; }
    }

	public sealed record WorkflowDefinition
	{
		public bool Enabled { get; init; }
		public SourceApplication Source { get; init; }
		public TargetApplication Target { get; init; }
	}
}
