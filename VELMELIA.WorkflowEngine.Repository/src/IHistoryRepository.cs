/*
 * Groups the history repositories for workflows, tasks and task instances; IJobsRepository exposes
 * it as History.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Repository
{ 
    [ImmutableObject(true)]
    public interface IHistoryRepository
    {
        ITaskHistoryRepository TaskHistory { get; }
        ITaskInstanceHistoryRepository TaskInstanceHistory { get; }
        IWorkflowHistoryRepository WorkflowHistory { get; }
    }
}
