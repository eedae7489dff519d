/*
 * Declares the storage contract for active tasks, which sit between workflows and task instances.
 * Adding a task returns its TaskId. Reads go by id, by parent workflow or across all tasks, and
 * writes change status or the wanted number of instances, or cancel and remove tasks. Child tasks
 * can be requested by a single workflow id, by several ids or by workflow data objects, each with
 * a Task-returning twin.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IActiveTaskRepository
    {
        TaskId AddTask(ActiveTaskData newTask);
        Task<TaskId> AddTaskAsync(ActiveTaskData newTask);
        void CancelTasks(IEnumerable<TaskId> taskIds);
        /// <summary>
        /// Unlike GetChildTasks, this takes an ICollection rather than any IEnumerable of
        /// workflows.
        /// </summary>
        ICollection<ActiveTaskData> GetAllActiveTasks(ICollection<ActiveWorkflowData> workflows);
        Task<ICollection<ActiveTaskData>> GetAllActiveTasksAsync(ICollection<ActiveWorkflowData> workflows);
        ICollection<ActiveTaskData> GetAllTasks();
        ICollection<ActiveTaskDisplayData> GetAllTasksDisplayData();
        Task<ICollection<ActiveTaskDisplayData>> GetAllTasksDisplayDataAsync();
        ICollection<ActiveTaskData> GetChildTasks(WorkflowId workflowId);
        ICollection<ActiveTaskData> GetChildTasks(IEnumerable<ActiveWorkflowData> workflows);
        ICollection<ActiveTaskData> GetChildTasks(IEnumerable<WorkflowId> workflowIds);
        Task<ICollection<ActiveTaskData>> GetChildTasksAsync(WorkflowId workflowId);
        Task<ICollection<ActiveTaskData>> GetChildTasksAsync(IEnumerable<ActiveWorkflowData> workflows);
        Task<ICollection<ActiveTaskData>> GetChildTasksAsync(IEnumerable<WorkflowId> workflowIds);
        ActiveTaskData GetTaskData(TaskId taskId);
        Task<ActiveTaskData> GetTaskDataAsync(TaskId taskId);
        void RemoveTasks(IEnumerable<TaskId> activeTaskIds);
        /// <summary>
        /// Stores a desired instance count for one task; it has no async twin.
        /// </summary>
        void UpdateNumberOfTaskInstancesDesired(TaskId taskId, int numberOfTaskInstances);
        void UpdateTasksStatus(IEnumerable<TaskId> taskIds, TaskWorkStatus newStatus, string statusComment);
        void UpdateTaskStatus(TaskId taskId, TaskWorkStatus newStatus, string statusComment);
        Task UpdateTaskStatusAsync(TaskId taskId, TaskWorkStatus newStatus, string statusComment);
    }
}
