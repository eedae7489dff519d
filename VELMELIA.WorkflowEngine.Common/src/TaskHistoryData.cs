using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VELMELIA.WorkflowEngine.Common
{
	/// <summary>
	/// Defines data about a task history.
	/// </summary>
	[DebuggerDisplay("{" + nameof(Id) + "}, Parent WF: {" + nameof(ParentWorkflowId) + "}, Step: {" + nameof(WorkflowStep) + "}, {" + nameof(Status) + "}")]
	public sealed class TaskHistoryData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TaskHistoryData" /> class.
		/// </summary>
		/// <param name="taskData">A <see cref="ActiveTaskData"/> for being the basis for this task history data.</param>
		/// <param name="activity">A <see cref="string" /> representing the name of the activity associated with this data.</param>
		/// <param name="workflowName">A <see cref="string" /> representing the name of the associated workflow for this data.</param>
		public TaskHistoryData(ActiveTaskData taskData, string activity, string workflowName)
		{
			// Null strings in the source become empty strings, so readers of the history never see
			// null in these fields.
			this.ForcedAssignToServerName = taskData.ForcedAssignToServerName ?? string.Empty;
			this.Id = taskData.Id;
			this.LastUpdate = taskData.LastUpdate;
			this.NumberRetryAttempts = taskData.NumberRetryAttempts;
			this.ParentWorkflowId = taskData.ParentWorkflowId;
			this.Priority = taskData.Priority;
			this.StartTime = taskData.StartTime;
			this.Status = taskData.Status;
			this.StatusComment = taskData.StatusComment ?? string.Empty;
			this.TaskDefinitionId = taskData.TaskDefinitionId;
			this.TaskInformation = taskData.TaskInformation ?? string.Empty;
			// Only the display text of the version is kept, not its id. taskData.VersionData must
			// not be null.
			this.ApplicationVersion = taskData.VersionData.DisplayString;
			this.WorkflowStep = taskData.WorkflowStep;
			this.Workspace = taskData.Workspace ?? string.Empty;
			this.Activity = activity ?? string.Empty;
			this.WorkflowName = workflowName ?? string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskHistoryData"/> class.
		/// </summary>
		/// <param name="id">A <see cref="TaskId"/> containing the unique identifier for this <see cref="TaskHistoryData"/>.</param>
		/// <param name="parentWorkflowId">A <see cref="WorkflowId"/> containing the unique identifier for the parent workflow for this <see cref="TaskHistoryData"/>.</param>
		/// <param name="taskDefinitionId">A <see cref="TaskDefinitionId"/> containing the unique identifier for the task identification for this <see cref="TaskHistoryData"/>.</param>
		/// <param name="workflowStep">A <see cref="StepSequence"/> representing the position within the overall workflow this record is mapped to.</param>
		/// <param name="workspace">A <see cref="string"/> representing the specific workspace that the operation manages.  Formerly known as legacyRunSetId.</param>
		/// <param name="applicationVersion">A <see cref="string"/> representing the specific application version combination to be used when processing this scheduled task.</param>
		/// <param name="forcedAssignServerName">A <see cref="string"/> that if provided specifies the exact agent server to be used during processing.</param>
		/// <param name="startTime">Start time of the task.</param>
		/// <param name="lastUpdate">Last update time of the task.</param>
		/// <param name="status"><see cref="TaskWorkStatus"/> indicating the status of this task.</param>
		/// <param name="statusComment"><see cref="string"/> containing comments for the status visibility.</param>
		/// <param name="numRetries">Integer defining the number of retries this task has been subjected to.</param>
		/// <param name="priority">Priority of the task.</param>
		/// <param name="taskInformation">Data to support the processing of the task.</param>
		/// <param name="activity">A <see cref="string" /> representing the name of the activity associated with this data.</param>
		/// <param name="workflowName">A <see cref="string" /> representing the name of the associated workflow for this data.</param>
		public TaskHistoryData(TaskId id, WorkflowId parentWorkflowId, TaskDefinitionId taskDefinitionId, StepSequence workflowStep, string workspace, string applicationVersion, string forcedAssignServerName, DateTime startTime, DateTime lastUpdate, TaskWorkStatus status, string statusComment, int numRetries, int priority, string taskInformation, string activity, string workflowName)
		{
			// The ids are copied as given, so NoId values are stored as they are, without
			// checking.
			this.Id = id;
			this.ParentWorkflowId = parentWorkflowId;
			this.TaskDefinitionId = taskDefinitionId;
			this.WorkflowStep = workflowStep;
			this.Workspace = workspace ?? string.Empty;
			this.ApplicationVersion = applicationVersion ?? string.Empty;
			this.ForcedAssignToServerName = forcedAssignServerName ?? string.Empty;
			this.StartTime = startTime;
			this.LastUpdate = lastUpdate;
			this.Status = status;
			this.StatusComment = statusComment ?? string.Empty;
			this.NumberRetryAttempts = numRetries;
			this.Priority = priority;
			this.TaskInformation = taskInformation ?? string.Empty;
			this.Activity = activity ?? string.Empty;
			this.WorkflowName = workflowName ?? string.Empty;
		}

		/// <summary>
		/// Gets the name of the activity associated with this data.
		/// </summary>
		/// <value>The name of the activity associated with this data.</value>
		public string Activity { get; }

		/// <summary>
		/// Gets a string representing the specific application version combination to be used when processing this scheduled task.
		/// </summary>
		/// <value>A string representing the specific application version combination to be used when processing this scheduled task.</value>
		public string ApplicationVersion { get; }

		/// <summary>
		/// Gets a string that if provided specifies the exact agent server to be used during processing.
		/// </summary>
		/// <value>A string that if provided specifies the exact agent server to be used during processing.</value>
		public string ForcedAssignToServerName { get; }

		/// <summary>
		/// Gets a <see cref="TaskId"/> indicating the unique ID for this task.
		/// </summary>
		/// <value>A <see cref="TaskId"/> indicating the unique ID for this task.</value>
		public TaskId Id { get; }

		/// <summary>
		/// Gets last update time of the task.
		/// </summary>
		/// <value>Last update time of the task.</value>
		public DateTime LastUpdate { get; }

		/// <summary>
		/// Gets an int representing the current number of retries that have been attempted on this task.
		/// </summary>
		/// <value>An int representing the current number of retries that have been attempted on this task.</value>
		public int NumberRetryAttempts { get; }

		/// <summary>
		/// Gets a <see cref="WorkflowId"/> containing the unique identifier for the parent workflow for this <see cref="TaskHistoryData"/>.
		/// </summary>
		/// <value>A <see cref="WorkflowId"/> containing the unique identifier for the parent workflow for this <see cref="TaskHistoryData"/>.</value>
		public WorkflowId ParentWorkflowId { get; }

		/// <summary>
		/// Gets the priority of the task.
		/// </summary>
		/// <value>The priority of the task.</value>
		public int Priority { get; }

		/// <summary>
		/// Gets start time of the task.
		/// </summary>
		/// <value>Start time of the task.</value>
		public DateTime StartTime { get; }

		/// <summary>
		/// Gets a <see cref="TaskWorkStatus"/> indicating the status of this task.
		/// </summary>
		/// <value>A <see cref="TaskWorkStatus"/> indicating the status of this task.</value>
		public TaskWorkStatus Status { get; }

		/// <summary>
		/// Gets a string containing comments for the status visibility.
		/// </summary>
		/// <value>A string containing comments for the status visibility.</value>
		public string StatusComment { get; }

		/// <summary>
		/// Gets a <see cref="TaskDefinitionId"/> containing the unique identifier for the task identification for this <see cref="TaskHistoryData"/>.
		/// </summary>
		/// <value>A <see cref="TaskDefinitionId"/> containing the unique identifier for the task identification for this <see cref="TaskHistoryData"/>.</value>
		public TaskDefinitionId TaskDefinitionId { get; }

		/// <summary>
		/// Gets data to support the processing of the task.
		/// </summary>
		/// <value>Data to support the processing of the task.</value>
		public string TaskInformation { get; }

		/// <summary>
		/// Gets the name of the associated workflow for this data.
		/// </summary>
		/// <value>The name of the associated workflow for this data.</value>
		public string WorkflowName { get; }

		/// <summary>
		/// Gets a <see cref="StepSequence"/> representing the position within the overall workflow this record is mapped to.
		/// </summary>
		/// <value>A <see cref="StepSequence"/> representing the position within the overall workflow this record is mapped to.</value>
		public StepSequence WorkflowStep { get; }

		/// <summary>
		/// Gets a string representing the specific workspace that the operation manages.  Formerly known as legacyRunSetId.
		/// </summary>
		/// <value>A string representing the specific workspace that the operation manages.  Formerly known as legacyRunSetId.</value>
		public string Workspace { get; }
	}

	/// <summary>
	/// Class to warp up the <see cref="TaskHistoryData"/> and the implementation of <see cref="IEqualityComparer{T}"/>
	/// </summary>
	public sealed class TaskHistoryIdComparer : EqualityComparer<TaskHistoryData>
	{
		// Property to preserve the default comparer instance
		public static TaskHistoryIdComparer Comparer { get; } = new TaskHistoryIdComparer();

		/// <summary>
		/// Two nulls count as equal. Otherwise records match by TaskId alone, and all other fields
		/// are ignored.
		/// </summary>
		public override bool Equals(TaskHistoryData? x, TaskHistoryData? y)
		{
			if (x == null && y == null)
				return true;
			else if (x == null || y == null)
				return false;
			else
				return x.Id == y.Id;
		}

		/// <summary>
		/// The hash is the raw task id, which matches Equals. A null obj throws
		/// NullReferenceException here.
		/// </summary>
		public override int GetHashCode(TaskHistoryData obj)
		{
			return (int)obj.Id;
		}
	}
}
