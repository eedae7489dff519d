using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

#nullable enable


namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    ///   Interface to the active entities of the workflow engine. The entities covered are
    ///   the workflows and tasks that are actively being executed or waiting to be executed.
    /// </summary>
    public interface IWorkflowActiveJobsManager
    {
        /// <summary>
        ///   Cancels the task.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="cancellationComment">
        ///   Comment as to why this task is being canceled. This comment will be set to
        ///   the history entry.  The comment will be visible in the administration
        ///   tool for administration and statistics purposes only.
        /// </param>
        Task CancelTaskAsync(TaskId taskId, string cancellationComment);

        /// <summary>
        ///   Synchronously Cancels the task. This is a blocking call.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="cancellationComment">
        ///   Comment as to why this task is being canceled. This comment will be set to
        ///   the history entry.  The comment will be visible in the administration
        ///   tool for administration and statistics purposes only.
        /// </param>
        void CancelTask(TaskId taskId, string cancellationComment);

        /// <summary>
        ///   Cancels the workflow.
        /// </summary>
        /// <param name="workflowId">The workflow identifier.</param>
        Task CancelWorkflowAsync(WorkflowId workflowId);

        /// <summary>
        ///   Synchronously Cancels the workflow. This is a blocking call.
        /// </summary>
        /// <param name="workflowId">The workflow identifier.</param>
        void CancelWorkflow(WorkflowId workflowId);

        /// <summary>
        ///   Gets all the active top-level workflows for a given workspace.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <returns>All the currently active top-level workflows for the given workspace.</returns>
        Task<ICollection<ActiveWorkflowData>> GetActiveRootWorkflowsForWorkspaceAsync(string workspace);

        /// <summary>
        ///   Synchronously gets all the active top-level workflows for a given workspace. This is a blocking call.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <returns>All the currently active top-level workflows for the given workspace.</returns>
        ICollection<ActiveWorkflowData> GetActiveRootWorkflowsForWorkspace(string workspace);

        /// <summary>
        ///   Gets the active workflows (both top level and embedded) for workspace.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <returns>All the currently active embedded and top-level workflows for the given workspace.</returns>
        Task<ICollection<ActiveWorkflowData>> GetActiveWorkflowsForWorkspaceAsync(string workspace);

        /// <summary>
        ///   Synchronously gets the active workflows (both top level and embedded) for workspace. This is a blocking call.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <returns>All the currently active embedded and top-level workflows for the given workspace.</returns>
        ICollection<ActiveWorkflowData> GetActiveWorkflowsForWorkspace(string workspace);

        /// <summary>
        ///   Gets all task instances across all the workspaces.
        /// </summary>
        Task<ICollection<ActiveTaskInstanceDisplayData>> GetAllTaskInstancesAsync();

        /// <summary>
        ///   Synchronously gets all task instances across all the workspaces. This is a blocking call.
        /// </summary>
        ICollection<ActiveTaskInstanceDisplayData> GetAllTaskInstances();

        /// <summary>
        ///   Gets all tasks across all the workspaces.
        /// </summary>
        Task<ICollection<ActiveTaskDisplayData>> GetAllTasksAsync();

        /// <summary>
        ///   Synchronously gets all tasks across all the workspaces. This is a blocking call.
        /// </summary>
        ICollection<ActiveTaskDisplayData> GetAllTasks();

        /// <summary>
        ///   Gets all (both top-level and embedded) workflows across all the workspaces.
        /// </summary>
        Task<ICollection<ActiveWorkflowDisplayData>> GetAllWorkflowsAsync();

        /// <summary>
        ///   Synchronously gets all (both top-level and embedded) workflows across all the workspaces.
        ///   This is a blocking call.
        /// </summary>
        ICollection<ActiveWorkflowDisplayData> GetAllWorkflows();

        /// <summary>
        ///   Gets the children of the specified task. The children can be either task instances
        ///   or workflows, depending on the definition of the task. For tasks created off of
        ///   applications, they are task instances.  For workflow steps the children are the
        ///   actual workflows directly contained inside the task.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>
        ///   All the child workflows and/or child task instances for a given task id.
        /// </returns>
        Task<ICollection<ActiveTaskInstanceData>> GetTaskChildrenAsync(TaskId taskId);

        /// <summary>
        ///   Gets the children of the specified tasks. The children can be either task instances
        ///   or workflows, depending on the type of the definitions of the tasks.
        ///   For tasks created off of applications, they are task instances.  For workflow steps
        ///   the children are the actual workflows directly contained inside the task.
        /// </summary>
        /// <param name="tasks">The task data.</param>
        /// <returns>All the child workflows and/or child task instances for a given task data.</returns>
        Task<ICollection<ActiveTaskInstanceData>> GetTaskChildrenAsync(IEnumerable<ActiveTaskData> tasks);

        /// <summary>
        ///   Gets the children of the specified tasks. The children can be either task instances
        ///   or workflows, depending on the type of the definitions of the tasks.
        ///   For tasks created off of applications, they are task instances.  For workflow steps
        ///   the children are the actual workflows directly contained inside the task.
        /// </summary>
        /// <param name="taskIds">The task identifiers.</param>
        /// <returns>All the child workflows and/or child task instances for a given task ids.</returns>
        Task<ICollection<ActiveTaskInstanceData>> GetTaskChildrenAsync(IEnumerable<TaskId> taskIds);

        /// <summary>
        ///   Synchronously gets the children of the specified task. The children can be either task instances
        ///   or workflows, depending on the type of the definitions of the tasks.
        ///   For tasks created off of applications, they are task instances.  For workflow steps the children
        ///   are the actual workflows directly contained inside the task. This is a blocking call.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>All the child workflows and/or child task instances for a given task id.</returns>
        ICollection<ActiveTaskInstanceData> GetTaskChildren(TaskId taskId);

        /// <summary>
        ///   Synchronously gets the children of the specified tasks. The children can be either task instances
        ///   or workflows, depending on the type of the definitions of the tasks.
        ///   For tasks created off of applications, they are task instances.  For workflow steps the children
        ///   are the actual workflows directly contained inside the task. This is a blocking call.
        /// </summary>
        /// <param name="tasks">The task data.</param>
        /// <returns> All the child workflows and/or child task instances for a given task data.</returns>
        ICollection<ActiveTaskInstanceData> GetTaskChildren(IEnumerable<ActiveTaskData> tasks);

        /// <summary>
        ///   Synchronously gets the children of the specified tasks. The children can be either task instances
        ///   or workflows, depending on the type of the definitions of the tasks.
        ///   For tasks created off of applications, they are task instances.  For workflow steps the children
        ///   are the actual workflows directly contained inside the task. This is a blocking call.
        /// </summary>
        /// <param name="taskIds">The task identifiers.</param>
        /// <returns>All the child workflows and/or child task instances for a given task ids.</returns>
        ICollection<ActiveTaskInstanceData> GetTaskChildren(IEnumerable<TaskId> taskIds);

        /// <summary>
        ///   Gets the task data (even for tasks that have already been completed).
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>The task identifier for the given task id (can be <c>null</c>).</returns>
        Task<ActiveTaskData?> GetTaskDataAsync(TaskId taskId);

        /// <summary>
        ///   Synchronously gets the task data (even for tasks that have already been completed).
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>The task identifier for the given task id (can be <c>null</c>).</returns>
        ActiveTaskData? GetTaskData(TaskId taskId);

        /// <summary>
        ///   Gets the task history data.
        /// </summary>
        /// <param name="daysBack">Days worth of data to pull.</param>
        /// <returns>All the task data from the past number of days specified.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">daysBack must be a positive number</exception>
        Task<ICollection<TaskHistoryData>> GetTaskHistoryDataAsync(int daysBack);

        /// <summary>
        ///   Synchronously gets the task history data. This is a blocking call.
        /// </summary>
        /// <param name="daysBack">Days worth of data to pull.</param>
        /// <returns>All the task data from the past number of days specified.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">daysBack must be a positive number</exception>
        ICollection<TaskHistoryData> GetTaskHistoryData(int daysBack);

        /// <summary>
        ///   Gets the task instance history data.
        /// </summary>
        /// <param name="daysBack">Days worth of data to pull.</param>
        /// <returns>All the task instance data from the past number of days specified.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">daysBack must be a positive number</exception>
        Task<ICollection<TaskInstanceHistoryData>> GetTaskInstanceHistoryDataAsync(int daysBack);

        /// <summary>
        ///   Synchronously gets the task instance history data. This is a blocking call.
        /// </summary>
        /// <param name="daysBack">Days worth of data to pull.</param>
        /// <returns>All the task instance data from the past number of days specified.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">daysBack must be a positive number</exception>
        ICollection<TaskInstanceHistoryData> GetTaskInstanceHistoryData(int daysBack);

        /// <summary>
        ///   Gets the workflow data for the specified work item.
        /// </summary>
        /// <param name="workflowId">The work item identifier.</param>
        /// <returns>The active workflow that matches the specified work item (can be <c>null</c>).</returns>
        Task<ActiveWorkflowData?> GetWorkflowAsync(WorkflowId workflowId);

        /// <summary>
        ///   Synchronously gets the workflow data for the specified work item. This is a blocking call.
        /// </summary>
        /// <param name="workflowId">The work item identifier.</param>
        /// <returns>The active workflow that matches the specified work item (can be <c>null</c>).</returns>
        ActiveWorkflowData? GetWorkflow(WorkflowId workflowId);

        /// <summary>
        ///   Gets the workflow history data.
        /// </summary>
        /// <param name="daysBack">Days worth of data to pull.</param>
        /// <returns>All the workflow data from the past number of days specified.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">daysBack must be a positive number</exception>
        Task<ICollection<WorkflowHistoryData>> GetWorkflowHistoryDataAsync(int daysBack);

        /// <summary>
        ///   Synchronously gets the history data for all the workflows. This is a blocking call.
        /// </summary>
        /// <param name="daysBack">Days worth of data to pull.</param>
        /// <returns>All the workflow data from the past number of days specified.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException">daysBack must be a positive number</exception>
        ICollection<WorkflowHistoryData> GetWorkflowHistoryData(int daysBack);

        /// <summary>
        ///   Gets all the child tasks for the specified workflow.  This function
        ///   gets all the children at any level of embedding, starting with those
        ///   directly stored in the workflow, and recursively going though all the
        ///   children workflows.
        /// </summary>
        /// <param name="workflowId">The workflow identifier.</param>
        /// <returns>
        ///   All the tasks belonging at any level to the specified workflow id.
        /// </returns>
        Task<ICollection<ActiveTaskData>> GetWorkflowChildTasksAsync(WorkflowId workflowId);

        /// <summary>
        ///   Synchronously gets all the child tasks for the specified workflow. This is a blocking call.
        ///   This function gets all the children at any level of embedding, starting with those
        ///   directly stored in the workflow, and recursively going though all the children workflows.
        /// </summary>
        /// <param name="workflowId">The workflow identifier.</param>
        /// <returns>All the tasks belonging at any level to the specified workflow id.</returns>
        ICollection<ActiveTaskData> GetWorkflowChildTasks(WorkflowId workflowId);

        /// <summary>
        ///   Gets all the child tasks for the specified workflows. This function
        ///   gets all the children at any level of embedding, starting with those
        ///   directly stored in the workflows, and recursively going though all the
        ///   children workflows.
        /// </summary>
        /// <param name="workflows">The workflow data.</param>
        /// <returns>
        ///   All the tasks belonging at any level to the specified workflow data.
        /// </returns>
        Task<ICollection<ActiveTaskData>> GetWorkflowChildTasksAsync(IEnumerable<ActiveWorkflowData> workflows);

        /// <summary>
        ///   Gets all the child tasks for the specified workflows. This function
        ///   gets all the children at any level of embedding, starting with those
        ///   directly stored in the workflows, and recursively going though all the
        ///   children workflows.
        /// </summary>
        /// <param name="workflowsIds">The workflows ids.</param>
        /// <returns>
        ///   All the tasks belonging at any level to the specified workflows ids.
        /// </returns>
        Task<ICollection<ActiveTaskData>> GetWorkflowChildTasksAsync(IEnumerable<WorkflowId> workflowsIds);

        /// <summary>
        ///   Synchronously gets all the child tasks for the specified workflows. This is a blocking call.
        ///   This function gets all the children at any level of embedding, starting with those
        ///   directly stored in the workflows, and recursively going though all the children workflows.
        /// </summary>
        /// <param name="workflows">The workflow data.</param>
        /// <returns>All the tasks belonging at any level to the specified workflow data.</returns>
        ICollection<ActiveTaskData> GetWorkflowChildTasks(IEnumerable<ActiveWorkflowData> workflows);

        /// <summary>
        ///   Synchronously gets all the child tasks for the specified workflows. This is a blocking call.
        ///   This function gets all the children at any level of embedding, starting with those
        ///   directly stored in the workflows, and recursively going though all the children workflows.
        /// </summary>
        /// <param name="workflowsIds">The workflows ids.</param>
        /// <returns>All the tasks belonging at any level to the specified workflows ids.</returns>
        ICollection<ActiveTaskData> GetWorkflowChildTasks(IEnumerable<WorkflowId> workflowsIds);

        /// <summary>
        ///   Gets the workspaces with work.
        /// </summary>
        Task<ICollection<string>> GetWorkspacesWithWorkAsync();

        /// <summary>
        ///   Synchronously gets the workspaces with work. This is a blocking call.
        /// </summary>
        ICollection<string> GetWorkspacesWithWork();

        /// <summary>
        ///   Retries the workflow.
        /// </summary>
        /// <param name="activeWorkflowId">The workflow identifier.</param>
        Task RetryWorkflowAsync(WorkflowId activeWorkflowId);

        /// <summary>
        ///   Synchronously retries the workflow. This is a blocking call.
        /// </summary>
        /// <param name="activeWorkflowId">The workflow identifier.</param>
        void RetryWorkflow(WorkflowId activeWorkflowId);

        /// <summary>
        ///   Starts the task.
        /// </summary>
        /// <param name="newTask">The task to be started.</param>
        /// <returns>The task id of the started task.</returns>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.ValidationException">
        ///   newTask - The input task data has failed validation. See the exception message for more details.
        /// </exception>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.WorkflowRelatedException">
        ///   newTask - The specified task was not found in the repository.  The task was neither workflow
        ///   definition of task instance creator.
        /// </exception>
        Task<TaskId> StartTaskAsync(ActiveTaskData newTask);

        /// <summary>
        ///   Synchronously starts the task. This is a blocking call.
        /// </summary>
        /// <param name="newTask">The task to be started.</param>
        /// <returns>The task id of the started task.</returns>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.ValidationException">
        ///   newTask - The input task data has failed validation. See the exception message for more details.
        /// </exception>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.WorkflowRelatedException">
        ///   newTask - The specified task was not found in the repository.  The task was neither workflow
        ///   definition of task instance creator.
        /// </exception>
        TaskId StartTask(ActiveTaskData newTask);

        /// <summary>
        ///   Starts the workflow.
        /// </summary>
        /// <param name="newWorkflow">
        ///   The workflow (must be completely specified by the user making this call, when this
        ///   call is used by the user outside of the engine).
        /// </param>
        /// <returns>The workflow id of the created workflow.</returns>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.ValidationException">
        ///   newWorkflow - The input task data has failed validation. See the exception message for more details.
        /// </exception>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.WorkflowRelatedException">
        ///   newWorkflow - Invalid new workflow (consistency checks failed. For example, the new workflow
        ///   might be pointing at an unexisting task definition.
        /// </exception>
        Task<WorkflowId> StartWorkflowAsync(ActiveWorkflowData newWorkflow);

        /// <summary>
        ///   Synchronously starts the workflow. This is a blocking call.
        /// </summary>
        /// <param name="newWorkflow">
        ///   The workflow (must be completely specified by the user making this call, when this
        ///   call is used by the user outside of the engine).
        /// </param>
        /// <returns>The workflow id of the created workflow.</returns>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.ValidationException">
        ///   newWorkflow - The input task data has failed validation. See the exception message for more details.
        /// </exception>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.WorkflowRelatedException">
        ///   newWorkflow - Invalid new workflow (consistency checks failed. For example, the new workflow
        ///   might be pointing at an unexisting task definition.
        /// </exception>
        WorkflowId StartWorkflow(ActiveWorkflowData newWorkflow);

        /// <summary>
        ///   Stops the task instance. This stops the task instance from running and waiting to send the
        ///   demand request (does NOT simulate an asynchronous stop through agent interface).
        /// </summary>
        /// <param name="taskId">The task instance identifier.</param>
        /// <param name="stopComment">
        ///   Comment as to why this task instance is being stopped. This comment will be set to
        ///   the history entry.  The comment will be visible in the administration
        ///   tool for administration and statistics purposes only.
        /// </param>
        Task StopTaskInstanceAsync(TaskInstanceId taskId, string stopComment);

        /// <summary>
        ///   Synchronously stops the task instance. This stops the task instance from running and waiting to send the
        ///   demand request (does NOT simulate an asynchronous stop through agent interface).
        ///   This is a blocking call.
        /// </summary>
        /// <param name="taskId">The task instance identifier.</param>
        /// <param name="stopComment">
        ///   Comment as to why this task instance is being stopped. This comment will be set to
        ///   the history entry.  The comment will be visible in the administration
        ///   tool for administration and statistics purposes only.
        /// </param>
        void StopTaskInstance(TaskInstanceId taskId, string stopComment);
    }
}
#nullable disable
