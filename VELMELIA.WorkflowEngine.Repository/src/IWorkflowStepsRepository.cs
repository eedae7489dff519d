/*
 * Declares storage operations for workflow steps, each as a blocking method and a Task-returning
 * counterpart. A step is addressed by its WorkflowDefinitionId together with a StepSequence, and
 * steps can be listed for one definition or for all.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    public interface IWorkflowStepsRepository
    {
        void AddWorkflowStep(WorkflowStepsData workflowStepsData);

        Task AddWorkflowStepAsync(WorkflowStepsData workflowStepsData);

        ICollection<WorkflowStepsData> GetAllWorkflowSteps();

        Task<ICollection<WorkflowStepsData>> GetAllWorkflowStepsAsync();

        ICollection<WorkflowStepsData> GetWorkflowSteps(WorkflowDefinitionId workflowDefinitionId);

        Task<ICollection<WorkflowStepsData>> GetWorkflowStepsAsync(
            WorkflowDefinitionId workflowDefinitionId);

        void RemoveWorkflowStep(WorkflowDefinitionId workflowDefinitionId, StepSequence stepNumber);

        Task RemoveWorkflowStepAsync(WorkflowDefinitionId workflowDefinitionId,
            StepSequence stepNumber);

        void UpdateWorkflowStep(WorkflowStepsData workflowStepsData);

        Task UpdateWorkflowStepAsync(WorkflowStepsData workflowStepsData);

        /// <summary>
        /// Takes the existing step data plus a separate target StepSequence, so both the current
        /// position and the new one are passed in.
        /// </summary>
        void UpdateWorkflowStepSequence(WorkflowStepsData workflowStepsData, StepSequence newSequence);

        Task UpdateWorkflowStepSequenceAsync(WorkflowStepsData workflowStepsData, 
            StepSequence newSequence);
    }
}
