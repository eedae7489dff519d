/*
 * Holds the in-memory record of one active workflow, plus a display wrapper that adds its name.
 * ActiveWorkflowData comes from either a short constructor for a new workflow or a full
 * constructor fed with stored values; the full one normalizes blank progress text and a null
 * version list. Status and CurrentExecutingStep can change after construction, while everything
 * else is fixed. ActiveWorkflowDisplayData forwards nearly every property to the wrapped workflow
 * and can be rebuilt from a workflow history row.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("{Id}, Defn: {WorkflowDefinitionId}, {Workspace}, Parent WF: {ParentWorkflowId}, {Status}")]
    public sealed class ActiveWorkflowData
    {
        /// <summary>
        /// Short constructor for a new workflow: workspace and taskInformation are stored as given,
        /// including null, while Id stays NoId and Status stays Queued.
        /// </summary>
        public ActiveWorkflowData(WorkflowDefinitionId workflowDefinitionId, String workspace, String taskInformation)
        {
            this.WorkflowDefinitionId = workflowDefinitionId;

            this.Workspace = workspace;

            this.TaskInformation = taskInformation;
        }

        /// <summary>
        /// Chains to the short constructor for definition, workspace and task info, then sets the
        /// rest. A blank progressInfo becomes "0:0" and a null applicationVersions becomes a fresh
        /// empty list, so ApplicationVersions is not null after this constructor.
        /// </summary>
        public ActiveWorkflowData(WorkflowId id, WorkflowDefinitionId workflowDefinitionId, StepSequence workflowStep, String workspace, Int32 priority, String taskInfo, WorkflowStatus status,
                                  StepSequence currentExecutingStep, String progressInfo, WorkflowId parentWorkflowId, DateTime startTime, DateTime lastUpdate,
                                  ICollection<AgentApplicationVersionId> applicationVersions) :
            this(workflowDefinitionId, workspace, taskInfo)
        {
            this.Id = id;
            this.WorkflowStep = workflowStep;
            this.Priority = priority;
            this.Status = status;
            this.CurrentExecutingStep = currentExecutingStep;
            this.ProgressInfo = String.IsNullOrWhiteSpace(progressInfo) ? "0:0" : progressInfo;
            this.ParentWorkflowId = parentWorkflowId;
            this.StartTime = startTime;
            this.LastUpdate = lastUpdate;
            this.ApplicationVersions = applicationVersions ?? new List<AgentApplicationVersionId>();
        }

        public ICollection<AgentApplicationVersionId> ApplicationVersions { get; init; } = new List<AgentApplicationVersionId>();

        public StepSequence CurrentExecutingStep { get; set; } = StepSequence.NotAStep;

        public WorkflowId Id { get; } = WorkflowId.NoId;

        /// <summary>
        /// True for InProgress, Queued, Cancel and Paused. IsCurrentlyExecutingWorkflow is narrower
        /// (only InProgress or Cancel), so a queued or paused workflow counts as executable but not
        /// as executing.
        /// </summary>
        public Boolean IsCurrentlyExecutableWorkflow =>
            this.Status == WorkflowStatus.InProgress || (this.Status == WorkflowStatus.Queued || this.Status == WorkflowStatus.Cancel || this.Status == WorkflowStatus.Paused);

        public Boolean IsCurrentlyExecutingWorkflow =>
            this.Status == WorkflowStatus.InProgress || this.Status == WorkflowStatus.Cancel;

        public WorkflowId ParentWorkflowId { get; init; } = WorkflowId.NotChildWorkflowId;

        /// <summary>
        /// Parses ProgressInfo into a new WorkflowProgress on every read; with the default, that is
        /// the text "0:0".
        /// </summary>
        public WorkflowProgress Progress => new WorkflowProgress(this.ProgressInfo);

        public Int32 Priority { get; init; } = 1000000;

        public String ProgressInfo { get; init; } = "0:0";

        public DateTime StartTime { get; init; } = DateTime.UtcNow;

        public DateTime LastUpdate { get; init; } = DateTime.UtcNow;

        /// <summary>
        /// Status and CurrentExecutingStep are the only settable members.
        /// </summary>
        public WorkflowStatus Status { get; set; } = WorkflowStatus.Queued;

        public String TaskInformation { get; init; }

        public WorkflowDefinitionId WorkflowDefinitionId { get; init; }

        public StepSequence WorkflowStep { get; init; } = StepSequence.NotAStep;

        public String Workspace { get; init; }

        public String ToNewWorkflowString() =>
            $"Workflow Definition ID: {this.WorkflowDefinitionId}";

        public override String ToString() =>
            $"ActiveWorkflow: ID: {this.Id}, Parent Workflow ID: {this.ParentWorkflowId}, Workflow Defn ID: {this.WorkflowDefinitionId}, Workspace: {this.Workspace}, WorkflowStep: {this.WorkflowStep}";
    }

    [DebuggerDisplay("{Id}, Defn: {WorkflowDefinitionId}, {Workspace}, Parent WF: {ParentWorkflowId}, {Status}")]
    public sealed class ActiveWorkflowDisplayData
    {
        /// <summary>
        /// History has no current step or progress text, so NotAStep and an empty string are
        /// passed; the constructor turns the empty string into "0:0".
        /// </summary>
        public ActiveWorkflowDisplayData(WorkflowHistoryData workflowHistory)
        {
            this.ActiveWorkflow = new ActiveWorkflowData(workflowHistory.Id, workflowHistory.WorkflowDefinitionId, workflowHistory.WorkflowStep, workflowHistory.Workspace, workflowHistory.Priority,
                                                         workflowHistory.TaskInformation, workflowHistory.Status, StepSequence.NotAStep, String.Empty, workflowHistory.ParentWorkflowId, workflowHistory.StartTime,
                                                         workflowHistory.LastUpdate, workflowHistory.ApplicationVersions);

            this.WorkflowName = workflowHistory.Name;
        }

        public ActiveWorkflowDisplayData(ActiveWorkflowData activeWorkflow, String workflowName)
        {
            this.ActiveWorkflow = activeWorkflow;

            this.WorkflowName = workflowName;
        }

        public ActiveWorkflowData ActiveWorkflow { get; init; }

        public ICollection<AgentApplicationVersionId> ApplicationVersions => this.ActiveWorkflow.ApplicationVersions;

        public StepSequence CurrentExecutingStep => this.ActiveWorkflow.CurrentExecutingStep;

        public WorkflowId Id => this.ActiveWorkflow.Id;

        public WorkflowId ParentWorkflowId => this.ActiveWorkflow.ParentWorkflowId;

        public WorkflowProgress Progress => this.ActiveWorkflow.Progress;

        public Int32 Priority => this.ActiveWorkflow.Priority;

        public String ProgressInfo => this.ActiveWorkflow.ProgressInfo;

        public DateTime StartTime => this.ActiveWorkflow.StartTime;

        public DateTime LastUpdate => this.ActiveWorkflow.LastUpdate;

        public WorkflowStatus Status => this.ActiveWorkflow.Status;

        public String TaskInformation => this.ActiveWorkflow.TaskInformation;

        public WorkflowDefinitionId WorkflowDefinitionId => this.ActiveWorkflow.WorkflowDefinitionId;

        public String WorkflowName { get; init; }

        public StepSequence WorkflowStep => this.ActiveWorkflow.WorkflowStep;

        public String Workspace => this.ActiveWorkflow.Workspace;
    }
}
