using System;

namespace VELMELIA.WorkflowEngine.Common
{
	/// <summary>
	/// Class to handle the task definitions.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{" + nameof(Id) + "}, {" + nameof(Activity) + "}")]
	public sealed class TaskDefinitionData
	{
		/// <summary>
		/// Default value for the maximum number of instances for any given task to run (per Workspace).
		/// </summary>
		public const int DefaultMaxInstancesPerWorkspace = 10000;

		/// <summary>
		/// Default value for the maximum number of new instances (per cycle) for any given task to run (defaults to 2).
		/// </summary>
		public const int DefaultMaxNumInstanceToSpawn = 2;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="activity">String containing the unique identifier for this task.</param>
		/// <param name="taskLibraryFileLocation">String containing the information about the specific library location path for this task instance.</param>
		/// <param name="applicationName"><see cref="string"/> containing name of application associated with this task definition.</param>
		public TaskDefinitionData(string activity, string taskLibraryFileLocation, string applicationName)
			: this(TaskDefinitionId.NoId, activity, string.Empty, applicationName, false, BaseAgentLibraryPathId.EmptyPathId, string.Empty, BaseAgentLibraryPathId.EmptyPathId, taskLibraryFileLocation, false, TaskDefinitionData.DefaultMaxInstancesPerWorkspace, TaskDefinitionData.DefaultMaxNumInstanceToSpawn, FailedTaskAction.Retry, false)
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">A <see cref="TaskDefinitionId"/> instance containing the unique identifier for this task.</param>
		/// <param name="activity">A string containing the name of task (activity).</param>
		/// <param name="description">A string containing the description of the task (activity).</param>
		/// <param name="applicationName"><see cref="string"/> containing name of application associated with this task definition.</param>
		/// <param name="is32bit">A bool representing if the task was created of a 32-bit code base or a 64-bit code base.</param>
		/// <param name="baseExePathId">A <see cref="BaseAgentLibraryPathId"/> instance containing information about the base library path for the agent wrapper probe exe.</param>
		/// <param name="agentWrapperExePath">A string containing the path to the agent wrapper exe to probe for <paramref name="taskLibraryFileLocation"/>.</param>
		/// <param name="baseLibraryPathId">A <see cref="BaseAgentLibraryPathId"/> instance containing information about the base library path for this task instance.</param>
		/// <param name="taskLibraryFileLocation">A string containing the information about the specific library location path for this task instance.</param>
		/// <param name="queryForNumberOfInstances">A boolean to keep track if the task should run the interrogation for the number of instances running.</param>
		/// <param name="maxNumberOfInstancesPerWorkspace">An int representing  the maximum number of instances per workspace.</param>
		/// <param name="maxNumberOfNewInstancesToSpawn">An int representing the maximum number of new instances to spawn.</param>
		/// <param name="failedAction">A <see cref="FailedTaskAction"/> value indicating the intention to apply if the given task fails execution.  Defaults to <see cref="FailedTaskAction.Retry"/>.</param>
		/// <param name="availableSlotChecksIgnoreOtherTaskTypes">A boolean to keep track if the available slot checks should ignore other task instances when checking for available slots.<see langword="true"/> indicates that the engine should ignore slots being used by other task instances; otherwise, <see langword="false" />.</param>
		public TaskDefinitionData(TaskDefinitionId id, string activity, string description, string applicationName, bool is32bit, BaseAgentLibraryPathId baseExePathId, string agentWrapperExePath, BaseAgentLibraryPathId baseLibraryPathId, string taskLibraryFileLocation, bool queryForNumberOfInstances, int maxNumberOfInstancesPerWorkspace, int maxNumberOfNewInstancesToSpawn, FailedTaskAction failedAction, bool availableSlotChecksIgnoreOtherTaskTypes)
		{
			// Whitespace-only values are rejected as well as null or empty.
			if (string.IsNullOrWhiteSpace(activity))
			{
				throw new ArgumentException($"{nameof(activity)} is null, empty or whitespace.", nameof(activity));
			}

			if (string.IsNullOrWhiteSpace(taskLibraryFileLocation))
			{
				throw new ArgumentException($"{nameof(taskLibraryFileLocation)} is null, empty or whitespace.", nameof(taskLibraryFileLocation));
			}

			this.Id = id;
			this.Activity = activity;
			// A null description or wrapper path is stored as empty, but a null applicationName is
			// kept as null.
			this.Description = description ?? string.Empty;
			this.ApplicationName = applicationName;
			this.Is32Bit = is32bit;
			this.BaseExePathId = baseExePathId;
			this.AgentWrapperExePath = agentWrapperExePath ?? string.Empty;
			this.BaseLibraryPathId = baseLibraryPathId;
			this.TaskLibraryFileLocation = taskLibraryFileLocation;
			this.QueryForNumberOfInstances = queryForNumberOfInstances;
			this.MaxNumberOfInstancesPerWorkspace = maxNumberOfInstancesPerWorkspace;
			this.MaxNumberOfNewInstancesToSpawn = maxNumberOfNewInstancesToSpawn;

			// This is the only property with a public setter, so it can change after construction.
			this.FailureAction = failedAction;
			this.AvailableSlotChecksIgnoreOtherTaskTypes = availableSlotChecksIgnoreOtherTaskTypes;
		}

		/// <summary>
		/// Gets a string containing the path to the agent wrapper exe to probe for the <see cref="TaskLibraryFileLocation"/>.
		/// </summary>
		/// <value>A string containing the path to the agent wrapper exe.</value>
		public string AgentWrapperExePath { get; init; } = string.Empty;

		/// <summary>
		/// Gets a string containing the name of task (activity).
		/// </summary>
		/// <value>A string containing the name of task (activity).</value>
		public string Activity { get; }

		/// <summary>
		/// Gets a <see cref="string" /> indicating the name of the application associated with this task definition.
		/// </summary>
		/// <value>A <see cref="string" /> indicating the name of the application associated with this task definition.</value>
		public string ApplicationName { get; }

		/// <summary>
		/// Gets a boolean to keep track if the available slot checks should ignore other task instances when checking for available slots.<see langword="true"/> indicates that the engine should ignore slots being used by other task instances; otherwise, <see langword="false" />.
		/// </summary>
		public bool AvailableSlotChecksIgnoreOtherTaskTypes { get; }

		/// <summary>
		/// Gets a <see cref="BaseAgentLibraryPathId"/> instance containing information about the base library path for the agent wrapper probe exe.
		/// </summary>
		/// <value>A <see cref="BaseAgentLibraryPathId"/> instance containing information about the base library path for the agent wrapper probe exe.</value>
		public BaseAgentLibraryPathId BaseExePathId { get; init; }

		/// <summary>
		/// Gets a <see cref="BaseAgentLibraryPathId"/> instance containing information about the base library path for the task instance.
		/// </summary>
		/// <value>A <see cref="BaseAgentLibraryPathId"/> instance containing information about the base library path for the task instance.</value>
		public BaseAgentLibraryPathId BaseLibraryPathId { get; init; }

		/// <summary>
		/// Gets a string containing the description for this task definition (activity).
		/// </summary>
		/// <value>A string containing the description for this task definition (activity).</value>
		public string Description { get; init; } = string.Empty;

		/// <summary>
		/// Gets or sets a <see cref="FailedTaskAction"/> value indicating the intention to apply if the given task fails execution.
		/// </summary>
		public FailedTaskAction FailureAction { get; set; } = FailedTaskAction.Retry;

		/// <summary>
		/// Gets a unique ID for this task definition.
		/// </summary>
		/// <value>A unique ID for this task definition.</value>
		public TaskDefinitionId Id { get; }

		/// <summary>
		/// Gets a bool representing if this is a 32-bit task.
		/// </summary>
		/// <value>A bool representing if this is a 32-bit task.</value>
		public bool Is32Bit { get; init; }

		/// <summary>
		/// Gets an int representing the maximum number of instances per workspace.
		/// </summary>
		/// <value>An int representing the maximum number of instances per workspace.</value>
		public int MaxNumberOfInstancesPerWorkspace { get; init; } = DefaultMaxInstancesPerWorkspace;

		/// <summary>
		/// Gets an int representing the maximum number of new instances to spawn.
		/// </summary>
		/// <value>An int representing the maximum number of new instances to spawn.</value>
		public int MaxNumberOfNewInstancesToSpawn { get; init; } = DefaultMaxNumInstanceToSpawn;

		/// <summary>
		/// Gets a boolean to keep track if the task should run the interrogation for the number of instances running.
		/// </summary>
		/// <value>A boolean to keep track if the task should run the interrogation for the number of instances running.</value>
		public bool QueryForNumberOfInstances { get; init; }

		/// <summary>
		/// Gets a string containing the path to the task's .NET assembly.
		/// </summary>
		/// <value>A string containing the path to the task's .NET assembly.</value>
		public string TaskLibraryFileLocation { get; init; } = string.Empty;

		public override string ToString() => $"TaskDefinition: ID: {this.Id}, Activity: {this.Activity}, BasePathId: {this.BaseLibraryPathId}, Library: {this.TaskLibraryFileLocation}, Exe: {this.AgentWrapperExePath}";
	}
}
