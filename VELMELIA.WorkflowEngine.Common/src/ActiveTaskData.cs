/*
 * Holds the engine's in-memory record of one active task, plus a display wrapper around it.
 * ActiveTaskData is built either from a task definition and agent version alone, which leaves
 * every other property at its initializer default, or from a full set of stored values. After
 * construction only Status and StatusComment can be changed. ActiveTaskDisplayData wraps one
 * ActiveTaskData and forwards most properties to it, adding workflow and activity names and a
 * version string. It can be built from a live task or rebuilt from a task history row.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Id}, Parent WF: {ParentWorkflowId}, Step: {WorkflowStep}, {Status}")]
    public sealed class ActiveTaskData
    {
        private const Int32 DefaultNumberOfDesiredTaskInstances = 1;

        /// <summary>
        /// Minimal form for a new task: Id stays NoId, Priority is 1000000, Status is Queued, and
        /// StartTime and LastUpdate both take UtcNow at the moment of construction.
        /// </summary>
        public ActiveTaskData(TaskDefinitionId taskDefinitionId, AgentApplicationVersionData versionData)
        {
            this.TaskDefinitionId = taskDefinitionId;

            this.VersionData = versionData;
        }

        /// <summary>
        /// versionData is null-checked inside the chained call, so a null throws before any
        /// property here is assigned. Workspace, StatusComment and TaskInformation map null to an
        /// empty string, but forcedAssignToServerName is stored as given and so can be null.
        /// </summary>
        public ActiveTaskData(TaskId id, TaskDefinitionId taskDefinitionId, WorkflowId parentWorkflowId, StepSequence workflowStep, String workspace, String forcedAssignToServerName, DateTime startTime, DateTime lastUpdate, TaskWorkStatus status, String statusComment, Int32 numberOfDesiredTaskInstances, Int32 numberRetries, Int32 priority, String taskInformation, AgentApplicationVersionData versionData) :
            this(taskDefinitionId, versionData ?? throw new ArgumentNullException("versionData"))
        {
            this.Id = id;
            this.ParentWorkflowId = parentWorkflowId;
            this.WorkflowStep = workflowStep;
            this.Workspace = workspace ?? String.Empty;
            this.ForcedAssignToServerName = forcedAssignToServerName;
            this.StartTime = startTime;
            this.LastUpdate = lastUpdate;
            this.Status = status;
            this.StatusComment = statusComment ?? String.Empty;
            this.NumberOfDesiredTaskInstances = numberOfDesiredTaskInstances;
            this.NumberRetryAttempts = numberRetries;
            this.Priority = priority;
            this.TaskInformation = taskInformation ?? String.Empty;
        }

        /// <summary>
        /// True only for InProgress, Queued, Cancel and Paused.
        /// </summary>
        public Boolean CanBeExecuted =>
            this.Status == TaskWorkStatus.InProgress || (this.Status == TaskWorkStatus.Queued || this.Status == TaskWorkStatus.Cancel || this.Status == TaskWorkStatus.Paused);

        public String ForcedAssignToServerName { get; init; } = String.Empty;

        /// <summary>
        /// Get-only, so only the full constructor can give it a real value; the short constructor
        /// leaves NoId.
        /// </summary>
        public TaskId Id { get; } = TaskId.NoId;

        public Int32 NumberOfDesiredTaskInstances { get; init; } = ActiveTaskData.DefaultNumberOfDesiredTaskInstances;

        public Int32 NumberRetryAttempts { get; init; }

        public WorkflowId ParentWorkflowId { get; init; } = WorkflowId.NotChildWorkflowId;

        public Int32 Priority { get; init; } = 1000000;

        public DateTime StartTime { get; init; } = DateTime.UtcNow;

        public DateTime LastUpdate { get; init; } = DateTime.UtcNow;

        /// <summary>
        /// Status and StatusComment are the only mutable members, so a task's state can change in
        /// place without rebuilding the object.
        /// </summary>
        public TaskWorkStatus Status { get; set; } = TaskWorkStatus.Queued;

        public String StatusComment { get; set; } = String.Empty;

        public TaskDefinitionId TaskDefinitionId { get; init; }

        public String TaskInformation { get; init; } = String.Empty;

        public AgentApplicationVersionData VersionData { get; init; }

        public StepSequence WorkflowStep { get; init; } = StepSequence.NotAStep;

        public String Workspace { get; init; } = String.Empty;

        /// <summary>
        /// Unlike ToString, leaves out the task Id.
        /// </summary>
        public String ToNewTaskString() =>
            $"Parent Workflow ID: {this.ParentWorkflowId}, Task Definition ID: {this.TaskDefinitionId}, Task Info: {this.TaskInformation}.";

        public override String ToString() =>
            $"ActiveTask: ID: {this.Id}, Parent Workflow ID: {this.ParentWorkflowId}, Task Definition ID: {this.TaskDefinitionId}, Task Info: {this.TaskInformation}.";
    }

    [DebuggerDisplay("{Id}, Parent WF: {ParentWorkflowId}, Step: {WorkflowStep}, {Status}")]
    public sealed class ActiveTaskDisplayData
    {
        /// <summary>
        /// Rebuilds an ActiveTaskData from history with NumberOfDesiredTaskInstances set to 0 and a
        /// version object whose name and version are empty. The readable version text comes
        /// straight from the history's ApplicationVersion into VersionData instead.
        /// </summary>
        public ActiveTaskDisplayData(TaskHistoryData taskHistory)
        {
            this.ActiveTask = new ActiveTaskData(taskHistory.Id, taskHistory.TaskDefinitionId, taskHistory.ParentWorkflowId, taskHistory.WorkflowStep, taskHistory.Workspace,
                                                 taskHistory.ForcedAssignToServerName, taskHistory.StartTime, taskHistory.LastUpdate, taskHistory.Status, taskHistory.StatusComment, 0,
                                                 taskHistory.NumberRetryAttempts, taskHistory.Priority, taskHistory.TaskInformation, new AgentApplicationVersionData(String.Empty, String.Empty, false));

            this.ParentWorkflowName = taskHistory.WorkflowName;

            this.TaskActivityName = taskHistory.Activity;

            this.VersionData = taskHistory.ApplicationVersion;
        }

        public ActiveTaskDisplayData(ActiveTaskData activeTask, String parentWorkflowName, String taskActivityName)
        {
            this.ActiveTask = activeTask;

            this.ParentWorkflowName = parentWorkflowName;

            this.TaskActivityName = taskActivityName;

            // Takes the "name v.version" text from AgentApplicationVersionData.DisplayString, so
            // both constructors leave VersionData as plain text.
            this.VersionData = activeTask.VersionData.DisplayString;
        }

        public ActiveTaskData ActiveTask { get; init; }

        public String ForcedAssignToServerName => this.ActiveTask.ForcedAssignToServerName;

        public TaskId Id => this.ActiveTask.Id;

        public DateTime LastUpdate => this.ActiveTask.LastUpdate;

        public Int32 NumberOfDesiredTaskInstances => this.ActiveTask.NumberOfDesiredTaskInstances;

        public Int32 NumberRetryAttempts => this.ActiveTask.NumberRetryAttempts;

        public WorkflowId ParentWorkflowId => this.ActiveTask.ParentWorkflowId;

        public String ParentWorkflowName { get; init; }

        public Int32 Priority => this.ActiveTask.Priority;

        public DateTime StartTime => this.ActiveTask.StartTime;

        public TaskWorkStatus Status => this.ActiveTask.Status;

        public String StatusComment => this.ActiveTask.StatusComment;

        public String TaskActivityName { get; init; }

        public TaskDefinitionId TaskDefinitionId => this.ActiveTask.TaskDefinitionId;

        public String TaskInformation => this.ActiveTask.TaskInformation;

        /// <summary>
        /// Get-only and set by both constructors; unlike ActiveTask.VersionData it holds text, not
        /// a version object.
        /// </summary>
        public String VersionData { get; }

        public StepSequence WorkflowStep => this.ActiveTask.WorkflowStep;

        public String Workspace => this.ActiveTask.Workspace;
    }
}
