/*
 * Declares an internal factory for engine services: three are built from a repository provider,
 * the database repository provider from a connector, and the configuration factory from no input.
 */
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api
{
    interface IDependencyFactory
    {
        IWorkflowActiveJobsManager CreateActiveJobsManager(IRepositoryProvider repositoryProvider);
        IConfigurationFactory CreateConfigurationFactory();
        IDatabaseRepositoryProvider CreateDatabaseRepositoryProvider(DbConnector dbConnector);
        /// <summary>
        /// Needs an existing engine manager, so call it only after that manager is built.
        /// </summary>
        IWorkflowDeveloperTools CreateWorkflowDeveloperTools(IWorkflowEngineManager workflowManager, IRepositoryProvider repositoryProvider);
        IWorkflowEnvironmentManager CreateWorkflowEnvironmentManager(IRepositoryProvider repositoryProvider);
    }
}
