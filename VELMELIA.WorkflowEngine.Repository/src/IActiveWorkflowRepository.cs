/*
 * Declares the storage contract for active workflows. Adding one returns its WorkflowId. Reads
 * select by id, by workspace, by parent workflow, by in-progress state or across all workflows,
 * and writes set the executing step, progress and status or cancel and remove workflows. Workflows
 * link to parents by id, so callers can fetch direct children or all descendants of a root, and
 * can fetch the root workflows of a workspace separately from all of its workflows.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IActiveWorkflowRepository
    {
        WorkflowId AddWorkflow(ActiveWorkflowData newWorkflow);
        Task<WorkflowId> AddWorkflowAsync(ActiveWorkflowData newWorkflow);
        void CancelWorkflows(IEnumerable<WorkflowId> workflowIds);
        ICollection<ActiveWorkflowData> GetActiveAndChildWorkflows();
        /// <summary>
        /// Root-only counterpart of GetActiveWorkflowsForWorkspace below.
        /// </summary>
        ICollection<ActiveWorkflowData> GetActiveRootWorkflowsForWorkspace(string workspace);
        Task<ICollection<ActiveWorkflowData>> GetActiveRootWorkflowsForWorkspaceAsync(string workspace);
        ICollection<ActiveWorkflowData> GetActiveWorkflowsForWorkspace(string workspace);
        Task<ICollection<ActiveWorkflowData>> GetActiveWorkflowsForWorkspaceAsync(string workspace);
        ICollection<ActiveWorkflowData> GetAllWorkflows();
        ICollection<ActiveWorkflowDisplayData> GetAllWorkflowsDisplayData();
        Task<ICollection<ActiveWorkflowDisplayData>> GetAllWorkflowsDisplayDataAsync();
        ICollection<ActiveWorkflowData> GetChildWorkflows(WorkflowId parentWorkflowId);
        Task<ICollection<ActiveWorkflowData>> GetChildWorkflowsAsync(WorkflowId parentWorkflowId);
        ICollection<ActiveWorkflowData> GetDescendentWorkflowsInOrder(WorkflowId rootWorkflowId);
        Task<ICollection<ActiveWorkflowData>> GetDescendentWorkflowsInOrderAsync(WorkflowId rootWorkflowId);
        ICollection<ActiveWorkflowData> GetInProgressWorkflows();
        Task<ICollection<ActiveWorkflowData>> GetInProgressWorkflowsAsync();
        ActiveWorkflowData GetWorkflow(WorkflowId workflowId);
        Task<ActiveWorkflowData> GetWorkflowAsync(WorkflowId workflowId);

        /// <summary>
        /// Returns workspace names as plain strings rather than workflow data.
        /// </summary>
        ICollection<string> GetWorkspacesWithWork();

        Task<ICollection<string>> GetWorkspacesWithWorkAsync();
        void RemoveWorkflows(IEnumerable<WorkflowId> workflowIds);
        /// <summary>
        /// StepSequence identifies the step being executed; UpdateWorkflowProgress also takes one
        /// alongside its progress value.
        /// </summary>
        void SetCurrentExecutingStep(WorkflowId workflowId, StepSequence newCurrentStep);
        void UpdateWorkflowProgress(WorkflowId workflowId, string progressInfo, StepSequence currentWorkflowStepNumber);
        /// <summary>
        /// Performs the same update as the overload above, with a WorkflowProgress value in place
        /// of free text.
        /// </summary>
        void UpdateWorkflowProgress(WorkflowId workflowId, WorkflowProgress progress, StepSequence currentWorkflowStepNumber);
        void UpdateWorkflowsStatus(IEnumerable<WorkflowId> workflowIds, WorkflowStatus newStatus);
        void UpdateWorkflowStatus(WorkflowId workflowId, WorkflowStatus newStatus);
        Task UpdateWorkflowStatusAsync(WorkflowId workflowId, WorkflowStatus newStatus);
        void UpdateWorkflowStatuses(IEnumerable<WorkflowId> workflowIds, WorkflowStatus newStatus);
    }
}
