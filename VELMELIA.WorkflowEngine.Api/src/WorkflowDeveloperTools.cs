using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// An executor that extends the normal ActiveJob executor functions
    /// </summary>
    /// <seealso cref="IActiveWorkflowExecutor" />
    internal sealed class WorkflowDeveloperTools : IWorkflowDeveloperTools
    {
        /// <summary>
        /// Gets the repos.
        /// </summary>
        /// <value>The repos.</value>
        private readonly IRepositoryProvider Repos;

        /// <summary>
        /// Gets the workflow mgr.
        /// </summary>
        /// <value>The workflow mgr.</value>
        private readonly IWorkflowEngineManager WorkflowMgr;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowDeveloperTools"/> class.
        /// </summary>
        /// <param name="workflowManager">The workflow manager.</param>
        /// <param name="repositoryProvider">The repository provider.</param>
        internal WorkflowDeveloperTools(IWorkflowEngineManager workflowManager, IRepositoryProvider repositoryProvider)
        {
            this.WorkflowMgr = workflowManager;
            this.Repos = repositoryProvider;
        }

        /// <summary>
        /// Gets the workflow executor.
        /// </summary>
        /// <param name="workflowInfo">The workflow information.</param>
        /// <returns>IActiveWorkflowDevExecutor.</returns>
        public IActiveWorkflowDevExecutor GetWorkflowExecutor(IWorkflowInfo workflowInfo)
        {
            // The application versions are read once, when the executor is created, so versions
            // added afterwards are not seen by that executor.
            var dataList = this.WorkflowMgr.GetEnvironmentManager().GetApplicationVersions();
            // The executor shares this tool's jobs repository and does not open its own
            // connection.
            return new ActiveWorkflowDevExecutor(workflowInfo, this.Repos.JobsRepository, dataList);
        }
    }
}
