using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// The Workflow Engine API instance for manipulating active workflows and tasks.
    /// </summary>
    internal sealed class WorkflowActiveJobsManager : IWorkflowActiveJobsManager
    {
        /// <summary>
        /// Every repository property below reads through this provider on each access, so the class
        /// holds no repository reference of its own. Nothing here checks it for null; a null
        /// provider only fails when a repository is first reached, inside the wrapper.
        /// </summary>
        private readonly IRepositoryProvider RepositoryProvider;

        /// <summary>
        /// Creates an instance of the Workflow active engine manager.
        /// </summary>
        /// <param name="repositoryProvider">Repository provider for different repositories.</param>
        internal WorkflowActiveJobsManager(IRepositoryProvider repositoryProvider)
        {
            // The provider is stored as given. Which repository instance is used is decided at
            // each call, not at construction.
            this.RepositoryProvider = repositoryProvider;
        }

        #region Repository Properties

        private ITaskHistoryRepository TaskHistory
        {
            // This property is re-evaluated on every use. If the provider hands out new repository
            // objects, each call gets the current one.
            get { return RepositoryProvider.JobsRepository.History.TaskHistory; }
        }

        private ITaskInstanceHistoryRepository TaskInstanceHistory
        {
            get { return RepositoryProvider.JobsRepository.History.TaskInstanceHistory; }
        }

        private IActiveTaskInstanceRepository TaskInstances
        {
            get { return RepositoryProvider.JobsRepository.TaskInstances; }
        }

        private IActiveTaskRepository Tasks
        {
            get { return RepositoryProvider.JobsRepository.Tasks; }
        }

        private IWorkflowHistoryRepository WorkflowHistory
        {
            get { return RepositoryProvider.JobsRepository.History.WorkflowHistory; }
        }

        private IActiveWorkflowRepository Workflows
        {
            get { return RepositoryProvider.JobsRepository.Workflows; }
        }

        #endregion

        /// <summary>
        /// Update a running task to cancelled state.
        /// </summary>
        /// <param name="taskId">Task to be canceled.</param>
        /// <param name="cancellationComment">Reason the task was cancelled.</param>
        public void CancelTask(TaskId taskId, string cancellationComment)
        {
            // The error message is built at the call site, before the wrapper's try block runs. An
            // exception thrown while building it is therefore not wrapped in
            // WorkflowRepositoryException. This applies to every method that formats an argument
            // into its message.
            ExecuteRepositoryAction(() => Tasks.UpdateTaskStatus(taskId, TaskWorkStatus.Cancelled, cancellationComment),
                                    "Error cancelling task " + taskId.ToString());
        }

        /// <summary>
        /// Update a running task to cancelled state.
        /// </summary>
        /// <param name="taskId">Task to be canceled.</param>
        /// <param name="cancellationComment">Reason the task was cancelled.</param>
        public async Task CancelTaskAsync(TaskId taskId, string cancellationComment)
        {
            await ExecuteRepositoryActionAsync(() => Tasks.UpdateTaskStatusAsync(taskId, TaskWorkStatus.Cancelled, cancellationComment),
                                               "Error cancelling task " + taskId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Update a workflow to cancel state.
        /// </summary>
        /// <param name="workflowId">Active workflow to be cancelled.</param>
        public void CancelWorkflow(WorkflowId workflowId)
        {
            // Cancelling only writes WorkflowStatus.Cancelled through the repository. Whether
            // child tasks are cancelled as well is decided by the repository, not here.
            ExecuteRepositoryAction(() => Workflows.UpdateWorkflowStatus(workflowId, WorkflowStatus.Cancelled),
                                    "Error cancelling workflow " + workflowId.ToString());
        }

        /// <summary>
        /// Update a workflow to cancel state.
        /// </summary>
        /// <param name="workflowId">Active workflow to be cancelled.</param>
        public async Task CancelWorkflowAsync(WorkflowId workflowId)
        {
            await ExecuteRepositoryActionAsync(() => Workflows.UpdateWorkflowStatusAsync(workflowId, WorkflowStatus.Cancelled),
                                               "Error cancelling workflow " + workflowId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Get all the root workflows for a given workspace.
        /// </summary>
        /// <param name="workspace">The workspace to fetch the workflows for. If no workspace is specified then workflows for all workspaces will be returned.</param>
        /// <returns>Collection of active workflows in the given workspace data.</returns>
        public ICollection<ActiveWorkflowData> GetActiveRootWorkflowsForWorkspace(string workspace)
        {
            // A null workspace concatenates as an empty string, so the message then reads "[]".
            // The brackets keep an empty or space-padded name visible in logs.
            return ExecuteRepositoryAction(() => Workflows.GetActiveRootWorkflowsForWorkspace(workspace),
                                           "Error getting root workflows for workspace [" + workspace + "]");
        }

        /// <summary>
        /// Get all the root workflows for a given workspace.
        /// </summary>
        /// <param name="workspace">The workspace to fetch the workflows for. If no workspace is specified then workflows for all workspaces will be returned.</param>
        /// <returns>Collection of active workflows in the given workspace data.</returns>
        public async Task<ICollection<ActiveWorkflowData>> GetActiveRootWorkflowsForWorkspaceAsync(string workspace)
        {
            return await ExecuteRepositoryActionAsync(() => Workflows.GetActiveRootWorkflowsForWorkspaceAsync(workspace),
                                                      "Error getting root workflows for workspace [" + workspace + "]").ConfigureAwait(false);
        }

        /// <summary>
        /// Get all the workflows for a given workspace.
        /// </summary>
        /// <param name="workspace">The workspace to fetch the workflows for. If no workspace is specified then workflows for all workspaces will be returned.</param>
        /// <returns>Collection of active workflows in the given workspace data.</returns>
        public ICollection<ActiveWorkflowData> GetActiveWorkflowsForWorkspace(string workspace)
        {
            return ExecuteRepositoryAction(() => Workflows.GetActiveWorkflowsForWorkspace(workspace),
                                           "Error getting workflows for workspace [" + workspace + "]");
        }

        /// <summary>
        /// Get all the workflows for a given workspace.
        /// </summary>
        /// <param name="workspace">The workspace to fetch the workflows for. If no workspace is specified then workflows for all workspaces will be returned.</param>
        /// <returns>Collection of active workflows in the given workspace data.</returns>
        public async Task<ICollection<ActiveWorkflowData>> GetActiveWorkflowsForWorkspaceAsync(string workspace)
        {
            return await ExecuteRepositoryActionAsync(() => Workflows.GetActiveWorkflowsForWorkspaceAsync(workspace),
                                                      "Error getting workflows for workspace [" + workspace + "]").ConfigureAwait(false);
        }

        /// <summary>
        /// Get all task instances.
        /// </summary>
        /// <returns>Returns all task instance display data.</returns>
        public ICollection<ActiveTaskInstanceDisplayData> GetAllTaskInstances()
        {
            // The message is a constant, so nothing outside the try block can throw before the
            // repository call.
            return ExecuteRepositoryAction(() => TaskInstances.GetTaskInstancesDisplayData(),
                                           "Error getting task instances.");
        }

        /// <summary>
        /// Get all task instances.
        /// </summary>
        /// <returns>Returns all task instance display data.</returns>
        public async Task<ICollection<ActiveTaskInstanceDisplayData>> GetAllTaskInstancesAsync()
        {
            return await ExecuteRepositoryActionAsync(() => TaskInstances.GetTaskInstancesDisplayDataAsync(),
                                                      "Error getting task instances.").ConfigureAwait(false);
        }

        /// <summary>
        /// Get all tasks.
        /// </summary>
        /// <returns>Returns all task display data.</returns>
        public ICollection<ActiveTaskDisplayData> GetAllTasks()
        {
            return ExecuteRepositoryAction(() => Tasks.GetAllTasksDisplayData(),
                                           "Error getting tasks.");
        }

        /// <summary>
        /// Get all tasks.
        /// </summary>
        /// <returns>Returns all task display data.</returns>
        public async Task<ICollection<ActiveTaskDisplayData>> GetAllTasksAsync()
        {
            return await ExecuteRepositoryActionAsync(() => Tasks.GetAllTasksDisplayDataAsync(),
                                                      "Error getting tasks.").ConfigureAwait(false);
        }

        /// <summary>
        /// Get all workflows.
        /// </summary>
        /// <returns>Returns all workflow display data.</returns>
        public ICollection<ActiveWorkflowDisplayData> GetAllWorkflows()
        {
            return ExecuteRepositoryAction(() => Workflows.GetAllWorkflowsDisplayData(),
                                           "Error getting workflows.");
        }

        /// <summary>
        /// Get all workflows.
        /// </summary>
        /// <returns>Returns all workflow display data.</returns>
        public async Task<ICollection<ActiveWorkflowDisplayData>> GetAllWorkflowsAsync()
        {
            return await ExecuteRepositoryActionAsync(() => Workflows.GetAllWorkflowsDisplayDataAsync(),
                                                      "Error getting workflows.").ConfigureAwait(false);
        }

        /// <summary>
        /// Get the task instances, for the given task, that have been started.
        /// </summary>
        /// <param name="taskId">Task to fetch the task instance children of.</param>
        /// <returns>Collection of task instances data.</returns>
        public ICollection<ActiveTaskInstanceData> GetTaskChildren(TaskId taskId)
        {
            return ExecuteRepositoryAction(() => TaskInstances.GetChildTaskInstances(taskId),
                                           "Error getting child task instances of task ID: " + taskId.ToString());
        }

        /// <summary>
        /// Get the task instances for the given tasks that have been started.
        /// </summary>
        /// <param name="tasks">Collection of task to get the task instance children of.</param>
        /// <returns>Collection of task instances data..</returns>
        public ICollection<ActiveTaskInstanceData> GetTaskChildren(IEnumerable<ActiveTaskData> tasks)
        {
            // Select is deferred, so taskIds is a lazy query over the caller's sequence.
            // String.Join in the message argument enumerates it once before the wrapper runs, and
            // the repository enumerates it again. A one-shot sequence, or one that changes in
            // between, can yield different IDs to the log and to the query. An element whose Id
            // throws, or a null tasks, fails outside the try and is not wrapped.
            var taskIds = tasks.Select(x => x.Id);
            // The lambda captures the same lazy query rather than a materialized list. Any
            // enumeration it triggers happens inside the try, so failures there are wrapped.
            return ExecuteRepositoryAction(() => TaskInstances.GetChildTaskInstances(taskIds),
                                           "Error getting task instance children of multiple task IDs: " + String.Join(",", taskIds));
        }

        /// <summary>
        /// Get the task instances for the given task IDs that have been started.
        /// </summary>
        /// <param name="taskIds">Collection of task IDs to get the task instance children of.</param>
        /// <returns>Collection of task instances data.</returns>
        public ICollection<ActiveTaskInstanceData> GetTaskChildren(IEnumerable<TaskId> taskIds)
        {
            // taskIds is enumerated once for the message and again by the repository. An empty
            // sequence gives a message ending in ": " with no IDs.
            return ExecuteRepositoryAction(() => TaskInstances.GetChildTaskInstances(taskIds),
                                           "Error getting task instance children of multiple task IDs: " + String.Join(",", taskIds));
        }

        /// <summary>
        /// Get the task instances, for the given task, that have been started.
        /// </summary>
        /// <param name="taskId">Task to fetch the task instance children of.</param>
        /// <returns>Collection of task instances data.</returns>
        public async Task<ICollection<ActiveTaskInstanceData>> GetTaskChildrenAsync(TaskId taskId)
        {
            return await ExecuteRepositoryActionAsync(() => TaskInstances.GetChildTaskInstancesAsync(taskId),
                                                      "Error getting child task instances of task ID: " + taskId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the task instances for the given tasks that have been started.
        /// </summary>
        /// <param name="tasks">Collection of task to get the task instance children of.</param>
        /// <returns>Collection of task instances data..</returns>
        public async Task<ICollection<ActiveTaskInstanceData>> GetTaskChildrenAsync(IEnumerable<ActiveTaskData> tasks)
        {
            // This delegates to the IEnumerable<TaskId> overload with a deferred projection. The
            // projection runs only when that overload joins the IDs for its message, which happens
            // before its try block.
            return await GetTaskChildrenAsync(tasks.Select(x => x.Id)).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the task instances for the given task IDs that have been started.
        /// </summary>
        /// <param name="taskIds">Collection of task IDs to get the task instance children of.</param>
        /// <returns>Collection of task instances data.</returns>
        public async Task<ICollection<ActiveTaskInstanceData>> GetTaskChildrenAsync(IEnumerable<TaskId> taskIds)
        {
            // The ID list is joined before the repository call, so the message shows the IDs as
            // they were before the query enumerated them. Enumeration failures here happen outside
            // the wrapper and are not wrapped.
            var taskIdsString = String.Join(",", taskIds);
            // The lambda is invoked inside the async wrapper. Both a synchronous throw and a
            // faulted task from the repository become WorkflowRepositoryException.
            return await ExecuteRepositoryActionAsync(() => TaskInstances.GetChildTaskInstancesAsync(taskIds),
                                                      "Error getting task instance children of multiple task IDs: " + taskIdsString).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the task data for a given task.
        /// </summary>
        /// <param name="taskId">Task to get the data of.</param>
        /// <returns>Task data.</returns>
        public ActiveTaskData GetTaskData(TaskId taskId)
        {
            return ExecuteRepositoryAction(() => Tasks.GetTaskData(taskId),
                                           "Error getting task data for " + taskId.ToString());
        }

        /// <summary>
        /// Get the task data for a given task.
        /// </summary>
        /// <param name="taskId">Task to get the data of.</param>
        /// <returns>Task data.</returns>
        public async Task<ActiveTaskData> GetTaskDataAsync(TaskId taskId)
        {
            return await ExecuteRepositoryActionAsync(() => Tasks.GetTaskDataAsync(taskId),
                                                      "Error getting task data for " + taskId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the task history for the last <paramref name="daysBack" /> number of days.
        /// <para />
        /// Includes all completed tasks that have the prop:
        /// <paramref name="daysBack" /> set.
        /// </summary>
        /// <param name="daysBack">How many days back of history to fetch.</param>
        /// <returns>Collection of task history data.</returns>
        public ICollection<TaskHistoryData> GetTaskHistoryData(int daysBack)
        {
            // daysBack is passed through unchecked. Zero, negative or very large values are left
            // for the repository to interpret.
            return ExecuteRepositoryAction(() => TaskHistory.GetHistoryData(daysBack),
                                           "Error getting task history data for the last : " + daysBack.ToString() + " days.");
        }

        /// <summary>
        /// Get the task history for the last <paramref name="daysBack" /> number of days.
        /// <para />
        /// Includes all completed tasks that have the prop:
        /// <paramref name="daysBack" /> set.
        /// </summary>
        /// <param name="daysBack">How many days back of history to fetch.</param>
        /// <returns>Collection of task history data.</returns>
        public async Task<ICollection<TaskHistoryData>> GetTaskHistoryDataAsync(int daysBack)
        {
            // This message differs slightly in wording from the synchronous overload. Anything
            // that matches on message text must allow for both forms.
            return await ExecuteRepositoryActionAsync(() => TaskHistory.GetHistoryDataAsync(daysBack),
                                                      "Error getting task history for the last " + daysBack.ToString() + " days.").ConfigureAwait(false);
        }

        /// <summary>
        /// Get the task instance history for the last <paramref name="daysBack" /> number of days.
        /// <para />
        /// Includes all completed task instances that have the prop:
        /// <paramref name="daysBack" />
        /// set.
        /// </summary>
        /// <param name="daysBack">How many days back of history to fetch.</param>
        /// <returns>Collection of task instance history data.</returns>
        public ICollection<TaskInstanceHistoryData> GetTaskInstanceHistoryData(int daysBack)
        {
            return ExecuteRepositoryAction(() => TaskInstanceHistory.GetHistoryData(daysBack),
                                           "Error getting task instance history data for the last : " + daysBack.ToString() + " days.");
        }

        /// <summary>
        /// Get the task instance history for the last <paramref name="daysBack" /> number of days.
        /// <para />
        /// Includes all completed task instances that have the prop:
        /// <paramref name="daysBack" />
        /// set.
        /// </summary>
        /// <param name="daysBack">How many days back of history to fetch.</param>
        /// <returns>Collection of task instance history data.</returns>
        public async Task<ICollection<TaskInstanceHistoryData>> GetTaskInstanceHistoryDataAsync(int daysBack)
        {
            return await ExecuteRepositoryActionAsync(() => TaskInstanceHistory.GetHistoryDataAsync(daysBack),
                                                      "Error getting task instance history for the last " + daysBack.ToString() + " days.").ConfigureAwait(false);
        }

        /// <summary>
        /// Get the workflow data for a given workflow.
        /// </summary>
        /// <param name="workflowId">Workflow to get the data of.</param>
        /// <returns>Workflow data.</returns>
        public ActiveWorkflowData GetWorkflow(WorkflowId workflowId)
        {
            return ExecuteRepositoryAction(() => Workflows.GetWorkflow(workflowId),
                                           "Error getting workflow data for " + workflowId.ToString());
        }

        /// <summary>
        /// Get the workflow data for a given workflow.
        /// </summary>
        /// <param name="workflowId">Workflow to get the data of.</param>
        /// <returns>Workflow data.</returns>
        public async Task<ActiveWorkflowData> GetWorkflowAsync(WorkflowId workflowId)
        {
            return await ExecuteRepositoryActionAsync(() => Workflows.GetWorkflowAsync(workflowId),
                                                      "Error getting workflow data for " + workflowId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the child tasks of the given workflow.
        /// </summary>
        /// <param name="workflowId">Workflow to get the child tasks of.</param>
        /// <returns>Collection of task data.</returns>
        public ICollection<ActiveTaskData> GetWorkflowChildTasks(WorkflowId workflowId)
        {
            return ExecuteRepositoryAction(() => Tasks.GetChildTasks(workflowId),
                                           "Error getting child tasks for " + workflowId.ToString());
        }

        /// <summary>
        /// Get the child tasks of the given workflows.
        /// </summary>
        /// <param name="workflows">Collection of workflows to get the child tasks of.</param>
        /// <returns>Collection of task data.</returns>
        public ICollection<ActiveTaskData> GetWorkflowChildTasks(IEnumerable<ActiveWorkflowData> workflows)
        {
            // Deferred, like the task overload: the IDs are enumerated once for the message and
            // again by the repository.
            var workflowsIds = workflows.Select(x => x.Id);
            // The string is built eagerly, before the wrapper. The later ToString on it returns
            // the same text.
            var workflowsIdsString = String.Join(",", workflowsIds);
            return ExecuteRepositoryAction(() => Tasks.GetChildTasks(workflowsIds),
                                           "Error getting child tasks for " + workflowsIdsString.ToString());
        }

        /// <summary>
        /// Get the child tasks of the given workflows.
        /// </summary>
        /// <param name="workflowsIds">Collection of workflow IDs to get the child tasks of.</param>
        /// <returns>Collection of task data.</returns>
        public ICollection<ActiveTaskData> GetWorkflowChildTasks(IEnumerable<WorkflowId> workflowsIds)
        {
            var workflowsIdsString = String.Join(",", workflowsIds);
            return ExecuteRepositoryAction(() => Tasks.GetChildTasks(workflowsIds),
                                           "Error getting child tasks for " + workflowsIdsString.ToString());
        }

        /// <summary>
        /// Get the child tasks of the given workflow.
        /// </summary>
        /// <param name="workflowId">Workflow to get the child tasks of.</param>
        /// <returns>Collection of task data.</returns>
        public async Task<ICollection<ActiveTaskData>> GetWorkflowChildTasksAsync(WorkflowId workflowId)
        {
            return await ExecuteRepositoryActionAsync(() => Tasks.GetChildTasksAsync(workflowId),
                                                      "Error getting child tasks for " + workflowId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the child tasks of the given workflows.
        /// </summary>
        /// <param name="workflows">Collection of workflows to get the child tasks of.</param>
        public async Task<ICollection<ActiveTaskData>> GetWorkflowChildTasksAsync(IEnumerable<ActiveWorkflowData> workflows)
        {
            // This delegates to the ID overload with a lazy projection. The projection is first
            // enumerated there, while the message is built, outside the try block.
            return await GetWorkflowChildTasksAsync(workflows.Select(x => x.Id)).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the child tasks of the given workflows.
        /// </summary>
        /// <param name="workflowsIds">Collection of workflow IDs to get the child tasks of.</param>
        /// <returns>Collection of task data.</returns>
        public async Task<ICollection<ActiveTaskData>> GetWorkflowChildTasksAsync(IEnumerable<WorkflowId> workflowsIds)
        {
            // Built before the call, so a failure while enumerating the caller's sequence is not
            // wrapped.
            var workflowsIdsString = String.Join(",", workflowsIds);
            return await ExecuteRepositoryActionAsync(() => Tasks.GetChildTasksAsync(workflowsIds),
                                                      "Error getting child tasks for " + workflowsIdsString.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the workflow history for the last <paramref name="daysBack" /> number of days.
        /// <para />
        /// Includes all completed workflows that have the prop:
        /// <paramref name="daysBack" />
        /// set.
        /// </summary>
        /// <param name="daysBack">How many days back of history to fetch.</param>
        /// <returns>Collection of workflow history data.</returns>
        public ICollection<WorkflowHistoryData> GetWorkflowHistoryData(int daysBack)
        {
            return ExecuteRepositoryAction(() => WorkflowHistory.GetHistoryData(daysBack),
                                           "Error getting workflow history data for the last : " + daysBack.ToString() + " days.");
        }

        /// <summary>
        /// Get the workflow history for the last <paramref name="daysBack" /> number of days.
        /// <para />
        /// Includes all completed workflows that have the prop:
        /// <paramref name="daysBack" />
        /// set.
        /// </summary>
        /// <param name="daysBack">How many days back of history to fetch.</param>
        /// <returns>Collection of workflow history data.</returns>
        public async Task<ICollection<WorkflowHistoryData>> GetWorkflowHistoryDataAsync(int daysBack)
        {
            return await ExecuteRepositoryActionAsync(() => WorkflowHistory.GetHistoryDataAsync(daysBack),
                                                      "Error getting workflow history for the last " + daysBack.ToString() + " days.").ConfigureAwait(false);
        }

        /// <summary>
        /// Get all workspaces that currently have active jobs.
        /// </summary>
        /// <returns>Workpace names.</returns>
        public async Task<ICollection<string>> GetWorkspacesWithWorkAsync()
        {
            return await ExecuteRepositoryActionAsync(() => Workflows.GetWorkspacesWithWorkAsync(),
                                                      "Error reading workspaces with work queued").ConfigureAwait(false);
        }

        /// <summary>
        /// Get all workspaces that currently have active jobs.
        /// </summary>
        /// <returns>Workpace names.</returns>
        public ICollection<string> GetWorkspacesWithWork()
        {
            return ExecuteRepositoryAction(() => Workflows.GetWorkspacesWithWork(),
                                           "Error reading workspaces with work queued");
        }

        /// <summary>
        /// Update the workflow status to be retried.
        /// </summary>
        /// <param name="activeWorkflowId">ID of the workflow to retry.</param>
        public void RetryWorkflow(WorkflowId activeWorkflowId)
        {
            // Retrying sets the status back to InProgress rather than to a dedicated retry state.
            // The engine then treats the workflow like one waiting for new work. Calling it twice
            // just writes the same status again.
            ExecuteRepositoryAction(() => Workflows.UpdateWorkflowStatus(activeWorkflowId, WorkflowStatus.InProgress),
                                    "Error trying to retry workflow: " + activeWorkflowId.ToString());
        }

        /// <summary>
        /// Update the workflow status to be retried.
        /// </summary>
        /// <param name="activeWorkflowId">ID of the workflow to retry.</param>
        public async Task RetryWorkflowAsync(WorkflowId activeWorkflowId)
        {
            await ExecuteRepositoryActionAsync(() => Workflows.UpdateWorkflowStatusAsync(activeWorkflowId, WorkflowStatus.InProgress),
                                               "Error trying to retry workflow: " + activeWorkflowId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Start a new task.
        /// </summary>
        /// <param name="newTask">The new task to start.</param>
        /// <returns>Newly created task's ID.</returns>
        public TaskId StartTask(ActiveTaskData newTask)
        {
            // ToNewTaskString is called on newTask before the repository is reached. A null
            // newTask therefore throws a NullReferenceException that is not wrapped. The returned
            // ID comes straight from the repository.
            return ExecuteRepositoryAction(() => Tasks.AddTask(newTask),
                                           "Error trying to start task: " + newTask.ToNewTaskString());
        }

        /// <summary>
        /// Start a new task.
        /// </summary>
        /// <param name="newTask">The new task to start.</param>
        /// <returns>Newly created task's ID.</returns>
        public async Task<TaskId> StartTaskAsync(ActiveTaskData newTask)
        {
            return await ExecuteRepositoryActionAsync(() => Tasks.AddTaskAsync(newTask),
                                                      "Error trying to start task: " + newTask.ToNewTaskString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Start a new workflow.
        /// </summary>
        /// <param name="newWorkflow">The new workflow to start.</param>
        /// <returns>Newly created workflow's ID.</returns>
        public WorkflowId StartWorkflow(ActiveWorkflowData newWorkflow)
        {
            // As with tasks, the description is built eagerly from newWorkflow, outside the
            // wrapper.
            return ExecuteRepositoryAction(() => Workflows.AddWorkflow(newWorkflow),
                                           "Error trying to start workflow: " + newWorkflow.ToNewWorkflowString());
        }

        /// <summary>
        /// Start a new workflow.
        /// </summary>
        /// <param name="newWorkflow">The new workflow to start.</param>
        /// <returns>Newly created workflow's ID.</returns>
        public async Task<WorkflowId> StartWorkflowAsync(ActiveWorkflowData newWorkflow)
        {
            return await ExecuteRepositoryActionAsync(() => Workflows.AddWorkflowAsync(newWorkflow),
                                                      "Error trying to start workflow: " + newWorkflow.ToNewWorkflowString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Update a running task instance to Stopped state.
        /// <para />
        /// When a task instance is stopped, this is used for forcing a task instance to stop work regardless if it is still processing items.
        /// <para/>
        /// This is helpful when stopping a task that is hanging on a WaitForWork call.
        /// </summary>
        /// <param name="taskInstanceId">Task instance to be stopped.</param>
        /// <param name="stopComment">Message explaining why the task instance was stopped.</param>
        public void StopTaskInstance(TaskInstanceId taskInstanceId, String stopComment)
        {
            // This only writes Stopped to the repository. The running instance must observe the
            // status itself; this call does not interrupt it.
            ExecuteRepositoryAction(() => TaskInstances.UpdateTaskInstanceStatus(taskInstanceId, TaskWorkStatus.Stopped, stopComment),
                                    "Error stopping task instance " + taskInstanceId.ToString());
        }

        /// <summary>
        /// Update a running task instance to Stopped state.
        /// <para />
        /// When a task instance is stopped, this is used for forcing a task instance to stop work regardless if it is still processing items.
        /// <para/>
        /// This is helpful when stopping a task that is hanging on a WaitForWork call.
        /// </summary>
        /// <param name="taskInstanceId">Task instance to be stopped.</param>
        /// <param name="stopComment">Message explaining why the task instance was stopped.</param>
        public async Task StopTaskInstanceAsync(TaskInstanceId taskInstanceId, String stopComment)
        {
            // The async form awaits the repository update inside the wrapper, so a fault is
            // wrapped and not left unobserved.
            await ExecuteRepositoryActionAsync(() => TaskInstances.UpdateTaskInstanceStatusAsync(taskInstanceId, TaskWorkStatus.Stopped, stopComment),
                                               "Error stopping task instance " + taskInstanceId.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Wrapper for handling execution of actions against repositories for proper error logging.
        /// </summary>
        /// <param name="action">Action to be executed.</param>
        /// <param name="errorMessage">Message to be used if the action throws an exception.</param>
        private void ExecuteRepositoryAction(Action action, string errorMessage)
        {
            // Every exception type is caught, including argument and cancellation exceptions
            // thrown by the repository. Callers see only WorkflowRepositoryException, with the
            // original as InnerException.
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                // Throwing a new exception keeps the original stack trace in InnerException, not
                // in the outer exception.
                throw new WorkflowRepositoryException(errorMessage, e);
            }
        }

        /// <summary>
        /// Wrapper for handling execution of actions against repositories for proper error logging.
        /// </summary>
        /// <param name="action">Action to be executed.</param>
        /// <param name="errorMessage">Message to be used if the action throws an exception.</param>
        private T ExecuteRepositoryAction<T>(Func<T> action, string errorMessage)
        {
            // The generic form returns the repository result unchanged. A null result passes
            // through without an error.
            try
            {
                return action.Invoke();
            }
            catch (Exception e)
            {
                throw new WorkflowRepositoryException(errorMessage, e);
            }
        }

        /// <summary>
        /// Wrapper for handling execution of actions against repositories for proper error logging.
        /// </summary>
        /// <param name="action">Action to be executed.</param>
        /// <param name="errorMessage">Message to be used if the action throws an exception.</param>
        private async Task<T> ExecuteRepositoryActionAsync<T>(Func<Task<T>> action, string errorMessage)
        {
            // Awaiting inside try is what lets faults from the returned task be caught here.
            // Returning the task without await would let them escape unwrapped.
            try
            {
                // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
                // This also lets a caller block on these methods without deadlocking on that
                // context. If action returns a null task, awaiting it throws a
                // NullReferenceException, which is wrapped.
                return await action.Invoke().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // An OperationCanceledException is also wrapped here. The returned task therefore
                // ends faulted, not cancelled.
                throw new WorkflowRepositoryException(errorMessage, e);
            }
        }

        /// <summary>
        /// Wrapper for handling execution of actions against repositories for proper error logging.
        /// </summary>
        /// <param name="action">Action to be executed.</param>
        /// <param name="errorMessage">Message to be used if the action throws an exception.</param>
        private async Task ExecuteRepositoryActionAsync(Func<Task> action, string errorMessage)
        {
            try
            {
                // The non-generic overload exists so that void-returning repository updates can be
                // awaited and wrapped the same way.
                await action.Invoke().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new WorkflowRepositoryException(errorMessage, e);
            }
        }
    }
}
