/*
 * Declares storage operations for workflow definitions, each as a blocking method and a
 * Task-returning counterpart. Definitions can be fetched all at once, by a list of
 * WorkflowDefinitionId values, by name, or by name together with version. Adding returns the id
 * that removal takes, while updates pass the whole WorkflowDefinitionData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    public interface IWorkflowDefinitionRepository
    {
        WorkflowDefinitionId AddWorkflowDefinition(WorkflowDefinitionData workflowDefinitionData);

        /// <summary>
        /// Adds a workflow definition to the configuration asynchronuously
        /// </summary>
        Task<WorkflowDefinitionId> AddWorkflowDefinitionAsync(WorkflowDefinitionData workflowDefinitionData);

        /// <summary>
        /// Name and version are both plain strings and a single definition is returned, whereas
        /// GetWorkflowDefinitionsByName returns a collection for a name alone.
        /// </summary>
        WorkflowDefinitionData GetWorkflowDefinitionByNameAndVersion(string workflowName, string workflowVersion);

        Task<WorkflowDefinitionData> GetWorkflowDefinitionByNameAndVersionAsync(string workflowName, string workflowVersion);

        ICollection<WorkflowDefinitionData> GetWorkflowDefinitions();

        ICollection<WorkflowDefinitionData> GetWorkflowDefinitions(IEnumerable<WorkflowDefinitionId> workflowDefinitionIds);

        Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsAsync();

        Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsAsync(IEnumerable<WorkflowDefinitionId> workflowDefinitionIds);

        ICollection<WorkflowDefinitionData> GetWorkflowDefinitionsByName(string workflowName);

        Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsByNameAsync(string workflowName);

        void RemoveWorkflowDefinition(WorkflowDefinitionId workflowDefinitionId);

        Task RemoveWorkflowDefinitionAsync(WorkflowDefinitionId workflowDefinitionId);

        void UpdateWorkflowDefinition(WorkflowDefinitionData workflowDefinitionData);

        Task UpdateWorkflowDefinitionAsync(WorkflowDefinitionData workflowDefinitionData);
    }
}
