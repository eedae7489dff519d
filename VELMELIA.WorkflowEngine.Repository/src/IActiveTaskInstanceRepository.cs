/*
 * Declares the storage contract for task instances: creating one and getting its new id, reading
 * instances by id, by parent task, by server, or by task definition, server and status, and
 * changing their status, progress and agent details or cancelling and removing them in batches.
 * Many members come as a blocking method plus a Task-returning twin. Others, including every batch
 * cancel, remove and status change, exist only in blocking form. Child instances can be requested
 * by one parent task id, by several ids or by the task data objects themselves.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    /// <summary>
    /// ImmutableObject is a System.ComponentModel designer hint that marks the type as read-only
    /// for property grids; it enforces nothing at run time.
    /// </summary>
    [ImmutableObject(true)]
    public interface IActiveTaskInstanceRepository
    {
        TaskInstanceId AddTaskInstance(ActiveTaskInstanceData newTaskInstance);
        Task<TaskInstanceId> AddTaskInstanceAsync(ActiveTaskInstanceData newTaskInstance);
        void CancelTaskInstances(IEnumerable<TaskInstanceId> taskInstanceIds);
        ICollection<ActiveTaskInstanceData> GetActiveTaskInstancesOnServers(IEnumerable<string> servers);
        Task<ICollection<ActiveTaskInstanceData>> GetActiveTaskInstancesOnServersAsync(IEnumerable<string> servers);
        ICollection<ActiveTaskInstanceData> GetAllTaskInstances(IEnumerable<ActiveTaskData> tasks);
        ICollection<ActiveTaskInstanceData> GetChildTaskInstances(TaskId parentTaskId);
        ICollection<ActiveTaskInstanceData> GetChildTaskInstances(IEnumerable<ActiveTaskData> tasks);
        ICollection<ActiveTaskInstanceData> GetChildTaskInstances(IEnumerable<TaskId> taskIds);
        Task<ICollection<ActiveTaskInstanceData>> GetChildTaskInstancesAsync(TaskId parentTaskId);
        Task<ICollection<ActiveTaskInstanceData>> GetChildTaskInstancesAsync(IEnumerable<ActiveTaskData> tasks);
        Task<ICollection<ActiveTaskInstanceData>> GetChildTaskInstancesAsync(IEnumerable<TaskId> taskIds);
        ActiveTaskInstanceData GetTaskInstanceData(TaskInstanceId taskInstanceId);
        Task<ActiveTaskInstanceData> GetTaskInstanceDataAsync(TaskInstanceId taskInstanceId);
        ICollection<ActiveTaskInstanceDisplayData> GetTaskInstancesDisplayData();
        Task<ICollection<ActiveTaskInstanceDisplayData>> GetTaskInstancesDisplayDataAsync();
        /// <summary>
        /// Filters on three values at once: the task definition, the server name and a work status.
        /// </summary>
        ICollection<ActiveTaskInstanceData> GetTaskTypeInstancesOnServer(TaskDefinitionId taskDefinitionId, string serverName, TaskWorkStatus status);
        Task<ICollection<ActiveTaskInstanceData>> GetTaskTypeInstancesOnServerAsync(TaskDefinitionId taskDefinitionId, string serverName, TaskWorkStatus status);
        void RemoveTaskInstances(IEnumerable<TaskInstanceId> taskInstanceIds);
        void UpdateTaskInstanceDataFromAgent(TaskInstanceId taskInstanceId, string serverName, int processId);
        void UpdateTaskInstanceProgress(TaskInstanceId taskInstanceId, string progress);
        /// <summary>
        /// Batch counterpart of UpdateTaskInstanceStatus below, applying one status and one comment
        /// to every listed id.
        /// </summary>
        void UpdateTaskInstancesStatus(IEnumerable<TaskInstanceId> taskInstanceIds, TaskWorkStatus newStatus, string statusComment);
        void UpdateTaskInstanceStatus(TaskInstanceId taskInstanceId, TaskWorkStatus newStatus, string statusComment);
        Task UpdateTaskInstanceStatusAsync(TaskInstanceId taskInstanceId, TaskWorkStatus newStatus, string statusComment);
        void UpdateTaskInstanceWhenCompleted(TaskInstanceId taskInstanceId, TaskWorkStatus newStatus, string statusComment, bool taskWorkComplete);
    }
}
