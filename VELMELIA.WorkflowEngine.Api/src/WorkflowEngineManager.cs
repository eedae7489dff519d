using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Workflow engine manager class. Gateway to all of the instance/engine definition methods.
    /// </summary>
    internal sealed class WorkflowEngineManager : IWorkflowEngineManager
    {
        /// <summary>
        /// Gets the dependency factory.
        /// </summary>
        /// <value>The dependency factory.</value>
        private readonly IDependencyFactory DependencyFactory;

        /// <summary>
        /// Gets the repository provider.
        /// </summary>
        /// <value>The repository provider.</value>
        private readonly IRepositoryProvider RepositoryProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowEngineManager"/> class.
        /// </summary>
        /// <param name="repositoryProvider">The repository provider.</param>
        /// <param name="dependencyFactory">The dependency factory.</param>
        internal WorkflowEngineManager(IRepositoryProvider repositoryProvider, IDependencyFactory dependencyFactory)
        {
            // One repository provider is shared by every manager this instance hands out.
            this.RepositoryProvider = repositoryProvider;
            this.DependencyFactory = dependencyFactory;
        }

        /// <summary>
        /// Gets the active jobs manager.
        /// </summary>
        /// <returns>The active jobs manager interface that deals with active job stuff.</returns>
        public IWorkflowActiveJobsManager GetActiveJobsManager()
        {
            // Each call makes a new active jobs manager; nothing is cached.
            return this.DependencyFactory.CreateActiveJobsManager(this.RepositoryProvider);
        }

        /// <summary>
        /// Gets the dev tools.
        /// </summary>
        /// <returns>IWorkflowDeveloperTools.</returns>
        public IWorkflowDeveloperTools GetDevTools()
        {
            // Passing this manager lets the developer tools reach the environment manager for the
            // application versions.
            return this.DependencyFactory.CreateWorkflowDeveloperTools(this, this.RepositoryProvider);
        }

        /// <summary>
        /// Gets the environment manager.
        /// </summary>
        /// <returns>Interface that will manage engine environment meta-data (applications, application versions, servers, repositories, applications).</returns>
        public IWorkflowEnvironmentManager GetEnvironmentManager()
        {
            // A new environment manager is made on each call, using the same shared repository
            // provider.
            return this.DependencyFactory.CreateWorkflowEnvironmentManager(RepositoryProvider);
        }
    }
}
