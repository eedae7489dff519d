/*
 * Immutable snapshot of a task instance's state for history, tagged with an activity string. One
 * constructor copies the fields from an ActiveTaskInstanceData and the other takes each value
 * directly. Both turn null strings into empty ones, so Servername, StatusComment and Activity are
 * never null after construction.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    [System.Diagnostics.DebuggerDisplay("{Id}, Parent Task: {ParentTaskId}, {Status}")]
    public sealed class TaskInstanceHistoryData
    {
        /// <summary>
        /// Reads each value from the live instance once, at construction; later changes to the
        /// instance's properties do not reach this record. Activity is the only value not taken
        /// from taskInstance.
        /// </summary>
        public TaskInstanceHistoryData(ActiveTaskInstanceData taskInstance, string activity)
        {
            Id = taskInstance.Id;
            LastUpdate = taskInstance.LastUpdate;
            ParentTaskId = taskInstance.ParentTaskId;
            ProcessId = taskInstance.ProcessId;
            Servername = taskInstance.Servername ?? string.Empty;
            StartTime = taskInstance.StartTime;
            Status = taskInstance.Status;
            StatusComment = taskInstance.StatusComment ?? string.Empty;
            TaskWorkComplete = taskInstance.TaskWorkComplete;
            Activity = activity ?? string.Empty;
        }

        /// <summary>
        /// Takes the values one by one in the order id, parent, times, status, comment, completion
        /// flag, server, process and activity, which differs from the copy constructor's assignment
        /// order, so positional arguments must follow this signature.
        /// </summary>
        public TaskInstanceHistoryData(TaskInstanceId id, TaskId parentTaskId, System.DateTime startTime, System.DateTime lastUpdate, TaskWorkStatus status, string statusComment, bool taskWorkComplete, string serverName, int processId, string activity)
        {
            Id = id;
            ParentTaskId = parentTaskId;
            StartTime = startTime;
            LastUpdate = lastUpdate;
            Status = status;
            StatusComment = statusComment ?? string.Empty;
            TaskWorkComplete = taskWorkComplete;
            Servername = serverName ?? string.Empty;
            ProcessId = processId;
            Activity = activity ?? string.Empty;
        }

        public string Activity { get; }

        public TaskInstanceId Id { get; }

        public System.DateTime LastUpdate { get; }

        public TaskId ParentTaskId { get; }

        public int ProcessId { get; }

        public string Servername { get; }

        public System.DateTime StartTime { get; }

        public TaskWorkStatus Status { get; }

        public string StatusComment { get; }

        public bool TaskWorkComplete { get; }


    }
}
