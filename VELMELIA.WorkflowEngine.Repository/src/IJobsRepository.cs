/*
 * Groups the job-side repositories for active workflows, tasks, task instances, workspace holds
 * and history; IRepositoryProvider exposes it as JobsRepository.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IJobsRepository
    {
        IHistoryRepository History { get; }
        IActiveTaskInstanceRepository TaskInstances { get; }
        IActiveTaskRepository Tasks { get; }
        IActiveWorkflowRepository Workflows { get; }
        IWorkspaceHoldRepository WorkspaceHolds { get; }
    }
}
