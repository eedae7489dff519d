using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines an active workflow manager that can only be used to develop or debug a workflow definition.
/// Because of this, workflows can only run on the same machine where the source files are.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Root Active WF ID: {RootActiveWorkflowId}")]
internal sealed class ActiveWorkflowDevExecutor : IActiveWorkflowDevExecutor
{
    /// <summary>
    /// The application versions from the config file for the application(s) being used.  Use only these versions, so that it references an actual file.
    /// </summary>
    private readonly ICollection<AgentApplicationVersionData> AppVersions;

    private readonly IJobsRepository JobsRepo;

    private readonly IWorkflowInfo WorkflowStepsTree;

    private List<ActiveWorkflowData> allActiveWorkflows;

    private int currentStepIndex;

    private WorkflowId currentWorkflowId;

    private ICollection<AgentApplicationVersionId> desiredAppVersionKeys;

    private ActiveTaskData? previousActiveTask;

    private TaskInstanceId previousActiveTaskInstanceId = TaskInstanceId.NoId;

    private WorkflowDefinitionData rootWorkflowDefinition;

    private string taskInformationToUse;

    private IList<WorkflowStepInfo> workflowSteps;

    private string workspaceToUse;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveWorkflowDevExecutor"/> class.
    /// </summary>
    /// <param name="workflowInfo">Gives information about what to execute next.</param>
    /// <param name="jobsRepository">The data store object for interacting with the workflow database.</param>
    /// <param name="configuredAppVersions">The application version information from the configuration file.</param>
    internal ActiveWorkflowDevExecutor(IWorkflowInfo workflowInfo,
                                       IJobsRepository jobsRepository,
                                       ICollection<AgentApplicationVersionData> configuredAppVersions)
    {
        WorkflowStepsTree = workflowInfo;
        JobsRepo = jobsRepository;
        AppVersions = configuredAppVersions;
    }

    /// <summary>
    /// Gets the root active workflow ID of the current workflow being worked on.
    /// </summary>
    public WorkflowId RootActiveWorkflowId { get; private set; }


    /// <summary>
    /// Performs actions to mark the active tasks as completed, and make sure that the parent workflows, progress, and statuses are updated.
    /// </summary>
    public void CompleteCurrentTask()
    {
        // If task instance is no longer needed (ie not NoId), complete it.
        if (previousActiveTaskInstanceId != TaskInstanceId.NoId)
        {
            // Store the updated information about the task instance.
            JobsRepo.TaskInstances.UpdateTaskInstanceStatus(previousActiveTaskInstanceId, TaskWorkStatus.Completed, string.Empty);
        }

        // If task is no longer needed (ie not on a NoId), complete it.
        if (previousActiveTask is not null && previousActiveTask.Id != TaskId.NoId)
        {
            // Update the task to indicate completion
            JobsRepo.Tasks.UpdateTaskStatus(previousActiveTask.Id, TaskWorkStatus.Completed, string.Empty);
            // Must run after the task status update so completed workflows cascade upward and
            // currentWorkflowId points at the right parent before the next step starts.
            UpdateParentWorkflows(previousActiveTask);
        }

        // Go to the next step
        currentStepIndex++;
    }


    /// <summary>
    /// Marks the current task instance (still processing) as a failure.
    /// </summary>
    public void FailCurrentTaskInstance()
    {
        // Task instance I need to fail.  Cancel it.
        if (previousActiveTaskInstanceId != TaskInstanceId.NoId)
        {
            // Failure is recorded as Failed and the step index is not advanced, so
            // RetryCurrentStep can rerun the same task.
            JobsRepo.TaskInstances.UpdateTaskInstanceStatus(previousActiveTaskInstanceId, TaskWorkStatus.Failed, string.Empty);
        }

        // Task id I need to fail. Cancel it.
        if (previousActiveTask is not null && previousActiveTask.Id != TaskId.NoId)
        {
            JobsRepo.Tasks.UpdateTaskStatus(previousActiveTask.Id, TaskWorkStatus.Failed, string.Empty);
        }
    }

    /// <summary>
    /// Restarts the current step/task that is in process of executing.  This could be desired for failed instances or
    /// even due to backing up to the last successful step and executing it again (for input gathering).
    /// </summary>
    /// <returns>The task instance data for the new instance.</returns>
    public ActiveTaskInstanceData RetryCurrentStep()
    {
        // Start a new task instance with the same task we already had.
        return StartNewTaskInstance(previousActiveTask!.Id);
    }


    /// <summary>
    /// Connects to an active workflow that was started earlier. The root and its descendant
    /// workflows and their tasks are read back, each step's status is reported, and the executor
    /// is placed on the first started task that is not completed (so it can be completed, failed or
    /// retried), or else on the step after the last one that was started.
    /// </summary>
    /// <param name="activeWorkflowData">The root active workflow to connect to.</param>
    /// <returns>The status of every step of the workflow definition, in execution order.</returns>
    public IList<ActiveStepStatusInfo> InitializeForExistingWorkflow(ActiveWorkflowData activeWorkflowData)
    {
        RootActiveWorkflowId = activeWorkflowData.Id;
        currentWorkflowId = RootActiveWorkflowId;
        workspaceToUse = activeWorkflowData.Workspace;
        taskInformationToUse = activeWorkflowData.TaskInformation;
        rootWorkflowDefinition = WorkflowStepsTree.GetRootWorkflow();
        desiredAppVersionKeys = activeWorkflowData.ApplicationVersions.ToList();

        workflowSteps = WorkflowStepsTree.GetAllStepsForWorkflowInOrder();
        // The root comes first, then its descendants, each parent before its children.
        allActiveWorkflows = JobsRepo.Workflows.GetDescendentWorkflowsInOrder(RootActiveWorkflowId).ToList();
        var activeTasks = JobsRepo.Tasks.GetChildTasks(allActiveWorkflows);

        previousActiveTask = null;
        previousActiveTaskInstanceId = TaskInstanceId.NoId;
        currentStepIndex = 0;

        var stepStatuses = new List<ActiveStepStatusInfo>();
        for (var stepIndex = 0; stepIndex < workflowSteps.Count; stepIndex++)
        {
            var step = workflowSteps[stepIndex];
            var stepStatus = new ActiveStepStatusInfo { StepInfo = step, Status = string.Empty, StatusComment = string.Empty };
            stepStatuses.Add(stepStatus);

            // A step's records hang under a workflow that runs the step's parent definition, at the
            // step's sequence.
            var parentWorkflowIds = allActiveWorkflows.Where(x => x.WorkflowDefinitionId == step.ParentWorkflowDefinitionId)
                                                      .Select(x => x.Id)
                                                      .ToList();
            if (step.IsWorkflowStep)
            {
                var childWorkflow = allActiveWorkflows.LastOrDefault(x => parentWorkflowIds.Contains(x.ParentWorkflowId)
                                                                          && x.WorkflowStep == step.Sequence
                                                                          && x.WorkflowDefinitionId == step.StepDefinitionId);
                if (childWorkflow is null)
                    continue;

                stepStatus.Status = childWorkflow.Status.GetDescription();
                stepStatus.IsCompleted = childWorkflow.Status == WorkflowStatus.Completed;
                if (previousActiveTask is null)
                    currentStepIndex = stepIndex + 1;
            }
            else
            {
                var task = activeTasks.LastOrDefault(x => parentWorkflowIds.Contains(x.ParentWorkflowId)
                                                          && x.WorkflowStep == step.Sequence
                                                          && x.TaskDefinitionId == step.StepDefinitionId);
                if (task is null)
                    continue;

                stepStatus.Status = task.Status.GetDescription();
                stepStatus.StatusComment = task.StatusComment;
                stepStatus.IsCompleted = task.Status == TaskWorkStatus.Completed;
                if (previousActiveTask is not null)
                    continue;

                if (stepStatus.IsCompleted)
                {
                    currentStepIndex = stepIndex + 1;
                }
                else
                {
                    // The unfinished task stays current, with its newest instance.
                    currentStepIndex = stepIndex;
                    previousActiveTask = task;
                    previousActiveTaskInstanceId = JobsRepo.TaskInstances.GetChildTaskInstances(task.Id)
                                                           .Select(x => x.Id)
                                                           .DefaultIfEmpty(TaskInstanceId.NoId)
                                                           .Max();
                    currentWorkflowId = task.ParentWorkflowId;
                }
            }
        }

        // The next task goes under the executable workflow that runs its step's parent definition,
        // the same match HandleChildWorkflows makes.
        if (previousActiveTask is null && currentStepIndex < workflowSteps.Count)
        {
            var nextStep = workflowSteps[currentStepIndex];
            currentWorkflowId = allActiveWorkflows.LastOrDefault(x => x.IsCurrentlyExecutableWorkflow
                                                                      && x.WorkflowDefinitionId == nextStep.ParentWorkflowDefinitionId)?.Id
                                ?? RootActiveWorkflowId;
        }

        return stepStatuses;
    }


    /// <summary>
    /// Starts the execution of a new workflow and returns the workflow instance ID.
    /// </summary>
    /// <param name="workspace">The directory to work within.</param>
    /// <param name="taskInformation">The task information text details and settings.</param>  
    /// <param name="appVersionsToUse">Which app versions to use for this instance.</param>
    /// <returns>The root workflow instance ID.</returns>
    public WorkflowId StartNewWorkflow(string workspace,
                                       string taskInformation,
                                       ICollection<AgentApplicationVersionData>? appVersionsToUse = null)
    {
        workspaceToUse = workspace;
        taskInformationToUse = taskInformation;
        rootWorkflowDefinition = WorkflowStepsTree.GetRootWorkflow();
        // No selection gives an empty key list, so GetVersionData falls back to the latest version
        // of every application.
        desiredAppVersionKeys = appVersionsToUse?.Select(x => x.Id).ToList() ?? [];

        var rootWorkflow = new ActiveWorkflowData(rootWorkflowDefinition.Id,
                                                  workspaceToUse,
                                                  taskInformationToUse)
                           {
                               ApplicationVersions = desiredAppVersionKeys,
                           };
        // The root is stored first because every child workflow and task refers to its ID.
        RootActiveWorkflowId = JobsRepo.Workflows.AddWorkflow(rootWorkflow);
        currentWorkflowId = RootActiveWorkflowId;

        // Update workflow status
        JobsRepo.Workflows.UpdateWorkflowStatus(RootActiveWorkflowId, WorkflowStatus.InProgress);

        workflowSteps = WorkflowStepsTree.GetAllStepsForWorkflowInOrder();
        allActiveWorkflows = [];
        // Read back from the store so the in-memory root has the same field values as the child
        // workflows added later.
        var activeWorkflowData = JobsRepo.Workflows.GetWorkflow(RootActiveWorkflowId);
        allActiveWorkflows.Add(activeWorkflowData);
        // Clears state from any earlier run so completion calls before the first step change
        // nothing.
        previousActiveTask = null;
        previousActiveTaskInstanceId = TaskInstanceId.NoId;
        currentStepIndex = 0;
        return RootActiveWorkflowId;
    }


    /// <summary>
    /// Gets the active task instance data associated with the next step in the workflow.
    /// </summary>
    /// <returns>A new active task instance.</returns>
    public ActiveTaskInstanceData? StartNextStep()
    {
        // If we are done, return null (nothing left to process).
        if (workflowSteps.Count <= currentStepIndex)
        {
            return null;
        }

        var currentStep = workflowSteps[currentStepIndex];

        // Handle any sub-workflows that are next up
        currentStep = HandleChildWorkflows(currentStep);

        return StartNewTask(currentStep);
    }

    /// <summary>
    /// Useful for finding the entry from the app versions for a specific application.
    /// </summary>
    /// <param name="desiredAppVersionKeys">The selected version keys for these version entries.</param>
    /// <param name="applicationName">The application name.</param>
    /// <returns>The version data for an application.</returns>
    private AgentApplicationVersionData GetVersionData(IEnumerable<AgentApplicationVersionId> desiredAppVersionKeys,
                                                       string applicationName)
    {
        // Use the desired version, or find the latest version if no selection was made for an app version.
        var appVersion = AppVersions.Where(x => desiredAppVersionKeys.Contains(x.Id))
                                    .SingleOrDefault(x => x.ApplicationName == applicationName);
        // Single throws when no latest version, or more than one, is configured for the
        // application; SingleOrDefault above throws when two selected keys match the same
        // application.
        return appVersion ?? AppVersions.Single(x => x.ApplicationName == applicationName && x.IsLatestVersion);
    }

    /// <summary>
    /// Checks a step and starts new workflows for any steps that are actually sub-workflows. This may cascade through
    /// multiple levels as we hit the first actual task.  Returns that final step ready to start.
    /// </summary>
    /// <param name="currentStep">Any workflow step, which should be a task step to process.</param>
    /// <returns>The original step, or a new step inside a nested workflow, ending in an actual task step instead of a subworkflow.</returns>
    private WorkflowStepInfo HandleChildWorkflows(WorkflowStepInfo currentStep)
    {
        // Loops because a sub-workflow's first step may itself be a sub-workflow; each level
        // creates one workflow record before descending.
        while (currentStep.IsWorkflowStep)
        {
            // Matches the parent by definition ID among executable workflows, so a definition can
            // appear once per active chain; First throws if the parent workflow was never started.
            var parentWorkflow = allActiveWorkflows.First(x => x.IsCurrentlyExecutableWorkflow
                                                               && x.WorkflowDefinitionId == currentStep.ParentWorkflowDefinitionId);

            // Create a new workflow
            var workflowData = new ActiveWorkflowData((WorkflowDefinitionId)currentStep.StepDefinitionId,
                                                      workspaceToUse,
                                                      taskInformationToUse)
                               {
                                   ParentWorkflowId = parentWorkflow.Id,
                                   WorkflowStep = currentStep.Sequence,
                               };
            currentWorkflowId = JobsRepo.Workflows.AddWorkflow(workflowData);

            // Update workflow status
            JobsRepo.Workflows.UpdateWorkflowStatus(currentWorkflowId, WorkflowStatus.InProgress);

            // Store the data in memory for continued use. Get by ID ensures all values are correctly set.
            workflowData = JobsRepo.Workflows.GetWorkflow(currentWorkflowId);
            allActiveWorkflows.Add(workflowData);

            // The parent is processing now, since the subworkflow is. Until the child is done,
            // incrementing the parent during each subworkflow is valid.
            IncrementActiveWorkflowProgress(parentWorkflow.Id);

            // Each sub-workflow step is consumed here, so the step after it must exist; a
            // sub-workflow as the last step throws ArgumentOutOfRangeException.
            currentStepIndex++;
            currentStep = workflowSteps[currentStepIndex];
        }

        return currentStep;
    }

    /// <summary>
    /// Updates the progress and the number of steps completed so far, using the current ID of the active workflow.
    /// </summary>
    /// <param name="workflowId">The workflow that is itself incrementing its progress.</param>
    private void IncrementActiveWorkflowProgress(WorkflowId workflowId)
    {
        // Get the current active workflow information
        var parentWorkflow = allActiveWorkflows.First(x => x.Id == workflowId);

        // Increment the step.  Note that when a workflow is complete, it will check against the max.  It can be greater than the max.
        parentWorkflow.CurrentExecutingStep++;

        // The max for this workflow will indicate whether we need to mark the workflow complete.
        var maxStepForWorkflow = workflowSteps.Where(x => x.ParentWorkflowDefinitionId == parentWorkflow.WorkflowDefinitionId)
                                              .Select(x => x.Sequence)
                                              .Max();

        // Note, not using WorkflowProgress's incrementing feature since it will not let me know when to terminate out of sub-workflows.
        var progress = new WorkflowProgress((int)parentWorkflow.CurrentExecutingStep, (int)maxStepForWorkflow);

        // Update the progress in the data store
        JobsRepo.Workflows.UpdateWorkflowProgress(parentWorkflow.Id, progress, parentWorkflow.CurrentExecutingStep);
    }
    /// <summary>
    /// Creates the task record, makes it the active task, bumps the parent's progress, then opens
    /// its first instance.
    /// </summary>
    private ActiveTaskInstanceData StartNewTask(WorkflowStepInfo currentStep)
    {
        var taskDefinition = WorkflowStepsTree.GetTaskDefinition((TaskDefinitionId)currentStep.StepDefinitionId);
        // The version is chosen per task by application name, so tasks of different applications
        // can run different versions.
        var versionToUse = GetVersionData(desiredAppVersionKeys, taskDefinition.ApplicationName);

        // Create a new task entry for the current step
        var taskData = new ActiveTaskData((TaskDefinitionId)currentStep.StepDefinitionId, versionToUse)
                       {
                           ParentWorkflowId = currentWorkflowId,
                           WorkflowStep = currentStep.Sequence,
                           Workspace = workspaceToUse,
                           Status = TaskWorkStatus.InProgress,
                           TaskInformation = taskInformationToUse,
                       };
        var taskId = JobsRepo.Tasks.AddTask(taskData);

        // Store the active task data
        previousActiveTask = JobsRepo.Tasks.GetTaskData(taskId);

        // Set the task as executing.  Update the parent workflow's progress.
        IncrementActiveWorkflowProgress(currentWorkflowId);

        // The task and its first instance share the InProgress status from the start.
        return StartNewTaskInstance(taskId);
    }

    /// <summary>
    /// Each call adds a new instance row for the same task; earlier instances keep their own stored
    /// status.
    /// </summary>
    private ActiveTaskInstanceData StartNewTaskInstance(TaskId taskId)
    {
        // Task instance that executes the task to process.
        var taskInstanceData = new ActiveTaskInstanceData(taskId)
                               {
                                   Status = TaskWorkStatus.InProgress,
                                   Servername = Environment.MachineName,
                               };
        var taskInstanceId = JobsRepo.TaskInstances.AddTaskInstance(taskInstanceData);

        // Need the full object data to return
        var taskInstanceDataIgnored = JobsRepo.TaskInstances.GetTaskInstanceData(taskInstanceId);
        // Remembered so completing or failing acts on the newest instance only.
        previousActiveTaskInstanceId = taskInstanceId;
        return taskInstanceDataIgnored;
    }

    /// <summary>
    /// Updates any parent workflows since the current task is now complete (or failed).
    /// This involves completing any workflows that are complete now, and setting the workflow's ID so new tasks can
    /// be associated with the right parent workflow. Also increments the workflow progress.
    /// </summary>
    /// <param name="currentTask">The task that was recently completed (or marked failed).</param>
    private void UpdateParentWorkflows(ActiveTaskData currentTask)
    {
        // Start with the parent, not the current
        var parentWorkflow = allActiveWorkflows.First(x => x.Id == currentTask.ParentWorkflowId);

        // If this set of tasks is done (current sequence for the workflow is the last step for the workflow), update any parent(s).
        // Get the max sequence within this parent workflow definition 
        var maxStepForWorkflow = workflowSteps.Where(x => x.ParentWorkflowDefinitionId == parentWorkflow.WorkflowDefinitionId)
                                              .Select(x => x.Sequence)
                                              .Max();

        // While the workflow is done, keep updating the parent workflows up to the root if necessary.
        // Can't let this go past the root, or may get unexpected exceptions.
        var maxReached = parentWorkflow.Id == RootActiveWorkflowId;
        // Walks upward while each finished workflow's counter has reached its last sequence, e.g.
        // a child with steps 1..3 and CurrentExecutingStep 3 completes and the loop then checks
        // its parent. The root stops the walk because it has no parent to look up.
        while (!maxReached && parentWorkflow.CurrentExecutingStep >= maxStepForWorkflow)
        {
            parentWorkflow.Status = WorkflowStatus.Completed;
            JobsRepo.Workflows.UpdateWorkflowStatus(parentWorkflow.Id, WorkflowStatus.Completed);

            // Move on up for the sub-workflow completion.
            parentWorkflow = allActiveWorkflows.First(x => x.Id == parentWorkflow.ParentWorkflowId);

            // Get the max sequence within this parent workflow definition 
            maxStepForWorkflow = workflowSteps.Where(x => x.ParentWorkflowDefinitionId == parentWorkflow.WorkflowDefinitionId)
                                              .Select(x => x.Sequence)
                                              .Max();
            maxReached = parentWorkflow.Id == RootActiveWorkflowId;
        }

        // Don't update progress on the parent being updated if the workflow is done.
        if (parentWorkflow.CurrentExecutingStep >= maxStepForWorkflow)
        {
            JobsRepo.Workflows.UpdateWorkflowStatus(parentWorkflow.Id, WorkflowStatus.Completed);
        }
        else
        {
            // Not done.  Don't mark it complete, and move onto the next step/task.
            currentWorkflowId = parentWorkflow.Id;
        }
    }
}
