using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Drives one workflow step by step for development tools; it must be initialized through
    /// StartNewWorkflow or InitializeForExistingWorkflow before the step operations are used.
    /// </summary>
    public interface IActiveWorkflowDevExecutor
    {
        /// <summary>
        /// Completes the currently executed task instance.
        /// </summary>
        void CompleteCurrentTask();

        /// <summary>
        /// Fails the currently executed task instance.
        /// </summary>
        void FailCurrentTaskInstance();

        /// <summary>
        /// Gets the "root" identifier for the active workflow being currently executed.
        /// </summary>
        WorkflowId RootActiveWorkflowId { get; }

        /// <summary>
        /// Initializes the active workflow tools to connect to the active workflow that is in the process of being executed.
        /// </summary>
        /// <param name="activeWorkflowData">The workflow that is being executed.</param>
        /// <returns>A list of statuses with current status per each step in the executed workflow.</returns>
        IList<ActiveStepStatusInfo> InitializeForExistingWorkflow(ActiveWorkflowData activeWorkflowData);

        /// <summary>
        /// Retries the execution of the current task instance.
        /// </summary>
        /// <returns>A newly created instance of the current task.</returns>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.TaskInstanceOperationException">Invalid operation on task instance.</exception>
        /// <exception cref="System.InvalidOperationException">Operation can not be performed at the current workflow execution stage.</exception>
        ActiveTaskInstanceData RetryCurrentStep();

        /// <summary>
        /// Initializes the active workflow tools and starts the execution of a new workflow.
        /// </summary>
        /// <param name="workspace">The workspace to execute the workflow in.</param>
        /// <param name="taskInformation">This task information will be passed to the designated tasks in the root workflow.</param>
        /// <param name="appVersionsToUse">If set, the workflow will be executed using the specific versions of the needed applications.</param>
        /// <returns>Workflow identifier.</returns>
        WorkflowId StartNewWorkflow(string workspace, string taskInformation, ICollection<AgentApplicationVersionData> appVersionsToUse = null);

        /// <summary>
        /// Starts the execution of the next step in the process definition.
        /// </summary>
        /// <returns>The instance of the task that is about to be executed.</returns>
        /// <exception cref="VELMELIA.WorkflowEngine.Common.TaskInstanceOperationException">Invalid operation on task instance.</exception>
        /// <exception cref="System.InvalidOperationException">Operation can not be performed at the current workflow execution stage.</exception>
        ActiveTaskInstanceData StartNextStep();
    }
}
