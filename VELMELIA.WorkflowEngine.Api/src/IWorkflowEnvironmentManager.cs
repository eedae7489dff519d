using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Gives access to the engine's environment meta-data: application versions, task and workflow
    /// definitions.
    /// </summary>
    public interface IWorkflowEnvironmentManager
    {
        /// <summary>
        /// Gets every configured agent application version.
        /// </summary>
        ICollection<AgentApplicationVersionData> GetApplicationVersions();

        /// <summary>
        /// Gets every task definition.
        /// </summary>
        ICollection<TaskDefinitionData> GetTaskDefinitions();

        /// <summary>
        /// Gets the workflow definition with the given name and version.
        /// </summary>
        WorkflowDefinitionData GetWorkflowDefinitionByNameAndVersion(string workflowName, string workflowVersion);

        /// <summary>
        /// Gets the definition tree of a workflow, as the developer tools take it.
        /// </summary>
        IWorkflowInfo GetWorkflowInfo(WorkflowDefinitionId workflowDefinitionId);
    }
}
