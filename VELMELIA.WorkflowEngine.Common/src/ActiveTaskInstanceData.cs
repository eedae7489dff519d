/*
 * Holds one running instance of a task, linked to its parent task by id and optionally by the
 * parent's full data, plus a display wrapper that adds an activity name. Every constructor passes
 * through the single-argument one, which sets ParentTaskId and clears progress; the wider ones
 * then overwrite the rest. All properties are init-only, so a status change means building a new
 * object. The status predicates group statuses into executing, ending, or either.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Id}, Parent Task: {ParentTaskId}, {Status}")]
    public sealed class ActiveTaskInstanceData
    {
        /// <summary>
        /// -1 is the process id whenever none is given, both in the ProcessId initializer and in
        /// the parent-data constructor.
        /// </summary>
        private const Int32 DefaultPid = -1;

        /// <summary>
        /// Backing field so that the init accessor of Progress can map null to an empty string.
        /// </summary>
        private String progress;

        /// <summary>
        /// New-instance shortcut: Id NoId, ParentTaskId copied from parentTaskData.Id, Status
        /// Queued, empty server, comment and progress, pid -1, and both times UtcNow.
        /// parentTaskData must not be null, because its Id is read while the arguments are built.
        /// </summary>
        public ActiveTaskInstanceData(ActiveTaskData parentTaskData) : this(TaskInstanceId.NoId, parentTaskData.Id, parentTaskData, String.Empty, TaskWorkStatus.Queued, String.Empty, false,
                                                                            ActiveTaskInstanceData.DefaultPid, DateTime.UtcNow, DateTime.UtcNow, String.Empty)
        {
        }

        public TaskInstanceId Id { get; init; } = TaskInstanceId.NoId;

        public DateTime LastUpdate { get; init; } = DateTime.UtcNow;

        public Int32 ProcessId { get; init; } = ActiveTaskInstanceData.DefaultPid;

        public String Servername { get; init; } = String.Empty;

        public DateTime StartTime { get; init; } = DateTime.UtcNow;

        public TaskWorkStatus Status { get; init; } = TaskWorkStatus.Queued;

        public String StatusComment { get; init; } = String.Empty;

        /// <summary>
        /// Leaves ParentTaskData null unless an object initializer or the wider constructor sets
        /// it.
        /// </summary>
        public ActiveTaskInstanceData(TaskId parentTaskId)
        {
            this.ParentTaskId = parentTaskId;
            this.progress = String.Empty;
        }

        /// <summary>
        /// Chains to the ParentTaskId constructor first, then overwrites every other property;
        /// serverName and statusComment are stored as given, and only progress is null-checked.
        /// </summary>
        public ActiveTaskInstanceData(TaskInstanceId id, TaskId parentTaskId, ActiveTaskData parentTaskData, String serverName, TaskWorkStatus status, String statusComment, Boolean taskWorkComplete,
                                      Int32 processId, DateTime lastUpdate, DateTime startTime, String progress) : this(parentTaskId)
        {
            this.Id = id;

            this.ParentTaskData = parentTaskData;

            this.Servername = serverName;

            this.Status = status;

            this.StatusComment = statusComment;

            this.TaskWorkComplete = taskWorkComplete;

            this.ProcessId = processId;

            this.LastUpdate = lastUpdate;

            this.StartTime = startTime;

            this.Progress = progress ?? String.Empty;
        }

        /// <summary>
        /// True for InProgress, Queued and Stop; Stop counts as executing here, while PendingStop
        /// counts as ending.
        /// </summary>
        public Boolean IsCurrentlyExecuting =>
            this.Status == TaskWorkStatus.InProgress || (this.Status == TaskWorkStatus.Queued || this.Status == TaskWorkStatus.Stop);

        public Boolean IsCurrentlyExecutingOrEnding =>
            this.IsCurrentlyExecuting || this.IsEnding;

        /// <summary>
        /// True only for PendingCancel, PendingStop and PendingKill.
        /// </summary>
        public Boolean IsEnding =>
            this.Status == TaskWorkStatus.PendingCancel || (this.Status == TaskWorkStatus.PendingStop || this.Status == TaskWorkStatus.PendingKill);

        public ActiveTaskData ParentTaskData { get; init; }

        public TaskId ParentTaskId { get; init; }

        public String Progress { get => this.progress; init => this.progress = value ?? String.Empty; }

        public Boolean TaskWorkComplete { get; init; }

        public override String ToString() =>
            $"ActiveTaskInstance: ID: {this.Id}, Parent Task ID: {this.ParentTaskId}, Servername: {this.Servername}, ProcessID: {this.ProcessId}";
    }

    [DebuggerDisplay("{Id}, Parent Task: {ParentTaskId}, {Status}")]
    public sealed class ActiveTaskInstanceDisplayData
    {
        public ActiveTaskInstanceDisplayData(TaskInstanceHistoryData taskInstanceHistory)
        {
            // History rows carry no progress or parent task data, so Progress is empty and
            // ParentTaskData stays null.
            this.ActiveTaskInstance = new ActiveTaskInstanceData(taskInstanceHistory.ParentTaskId) {
                                          Id = taskInstanceHistory.Id,
                                          LastUpdate = taskInstanceHistory.LastUpdate,
                                          ProcessId = taskInstanceHistory.ProcessId,
                                          Progress = String.Empty,
                                          Servername = taskInstanceHistory.Servername,
                                          StartTime = taskInstanceHistory.StartTime,
                                          Status = taskInstanceHistory.Status,
                                          StatusComment = taskInstanceHistory.StatusComment,
                                          TaskWorkComplete = taskInstanceHistory.TaskWorkComplete
                                      };

            this.TaskActivity = taskInstanceHistory.Activity;
        }

        public ActiveTaskInstanceDisplayData(ActiveTaskInstanceData taskInstanceData, String taskActivity)
        {
            this.ActiveTaskInstance = taskInstanceData;

            this.TaskActivity = taskActivity;
        }

        public ActiveTaskInstanceData ActiveTaskInstance { get; init; }

        public TaskInstanceId Id => this.ActiveTaskInstance.Id;

        public DateTime LastUpdate => this.ActiveTaskInstance.LastUpdate;

        public ActiveTaskData ParentTaskData => this.ActiveTaskInstance.ParentTaskData;

        public TaskId ParentTaskId => this.ActiveTaskInstance.ParentTaskId;

        public Int32 ProcessId => this.ActiveTaskInstance.ProcessId;

        public String Progress => this.ActiveTaskInstance.Progress;

        public String Servername => this.ActiveTaskInstance.Servername;

        public DateTime StartTime => this.ActiveTaskInstance.StartTime;

        public TaskWorkStatus Status => this.ActiveTaskInstance.Status;

        public String StatusComment => this.ActiveTaskInstance.StatusComment;

        public String TaskActivity { get; init; }

        public Boolean TaskWorkComplete => this.ActiveTaskInstance.TaskWorkComplete;
    }
}
