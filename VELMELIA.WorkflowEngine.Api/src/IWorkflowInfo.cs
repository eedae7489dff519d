using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Read-only view over one workflow definition tree: its steps in order and the task and
    /// workflow definitions they reference.
    /// </summary>
    public interface IWorkflowInfo
    {
        WorkflowDefinitionId RootWorkflowDefinitionId { get; }

        /// <summary>
        /// Most members come as a synchronous and a Task-returning pair with the same result type.
        /// A change to one signature needs the same change to its twin.
        /// </summary>
        IList<WorkflowStepInfo> GetAllStepsForWorkflowInOrder();

        Task<IList<WorkflowStepInfo>> GetAllStepsForWorkflowInOrderAsync();

        WorkflowDefinitionData GetRootWorkflow();

        TaskDefinitionData GetTaskDefinition(TaskDefinitionId taskDefinitionId);

        Task<TaskDefinitionData> GetTaskDefinitionAsync(TaskDefinitionId taskDefinitionId);

        ICollection<TaskDefinitionData> GetTaskDefinitions();

        Task<ICollection<TaskDefinitionData>> GetTaskDefinitionsAsync();

        /// <summary>
        /// Both this and GetAllStepsForWorkflowInOrder return WorkflowStepInfo lists. Which steps
        /// each one includes is left to the implementation.
        /// </summary>
        IList<WorkflowStepInfo> GetTasksInOrderOfExecution();

        Task<IList<WorkflowStepInfo>> GetTasksInOrderOfExecutionAsync();

        WorkflowDefinitionData GetWorkflowDefinition(WorkflowDefinitionId workflowDefinitionId);

        Task<WorkflowDefinitionData> GetWorkflowDefinitionAsync(WorkflowDefinitionId workflowDefinitionId);

        ICollection<WorkflowDefinitionData> GetWorkflowDefinitions();

        Task<ICollection<WorkflowDefinitionData>> GetWorkflowDefinitionsAsync();
    }
}
