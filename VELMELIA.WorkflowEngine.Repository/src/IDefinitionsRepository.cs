/*
 * Groups the definition sub-repositories for library paths, task definitions, workflow definitions
 * and workflow steps. It also offers reads for all definitions as one DefinitionConfiguration and
 * for the steps of one workflow.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IDefinitionsRepository
    {
        IBaseAgentLibraryPathsRepository BaseAgentLibraryPaths { get; }
        ITaskDefinitionRepository TaskDefinitions { get; }
        IWorkflowDefinitionRepository WorkflowDefinitions { get; }
        IWorkflowStepsRepository WorkflowSteps { get; }

        /// <summary>
        /// Returns an IList rather than an ICollection, so callers can index steps by position.
        /// </summary>
        IList<WorkflowStepInfo> GetAllStepsForWorkflowInOrder(WorkflowDefinitionId workflowDefinitionId);
        Task<IList<WorkflowStepInfo>> GetAllStepsForWorkflowInOrderAsync(WorkflowDefinitionId workflowDefinitionId);
        DefinitionConfiguration GetDefinitions();
        Task<DefinitionConfiguration> GetDefinitionsAsync();
    }
}
