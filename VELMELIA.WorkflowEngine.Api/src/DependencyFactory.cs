/*
 * Each API interface is matched to one concrete class here, and every call builds a fresh instance
 * from its arguments, with no state kept between calls.
 */
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.Api;

/// <summary>
/// Defines a dependency factory that the API can use to instantiate concrete classes within the application.
/// </summary>
internal sealed class DependencyFactory : IDependencyFactory
{
    /// <inheritdoc cref="IDependencyFactory.CreateActiveJobsManager"/>
    public IWorkflowActiveJobsManager CreateActiveJobsManager(IRepositoryProvider repositoryProvider)
    {
        // A new manager is built on every call, so callers that need to share one must keep the
        // instance themselves.
        return new WorkflowActiveJobsManager(repositoryProvider);
    }

    /// <inheritdoc cref="IDependencyFactory.CreateConfigurationFactory"/>
    public IConfigurationFactory CreateConfigurationFactory()
    {
        // Unlike the other creators this takes no arguments, so nothing from the caller reaches
        // the configuration factory.
        return new ConfigurationFactory();
    }

    /// <inheritdoc cref="IDependencyFactory.CreateDatabaseRepositoryProvider"/>
    public IDatabaseRepositoryProvider CreateDatabaseRepositoryProvider(DbConnector dbConnector)
    {
        // This is the only creator given the raw DbConnector rather than an IRepositoryProvider.
        return new DatabaseRepositoryProvider(dbConnector);
    }

    /// <inheritdoc cref="IDependencyFactory.CreateWorkflowDeveloperTools"/>
    public IWorkflowDeveloperTools CreateWorkflowDeveloperTools(IWorkflowEngineManager workflowManager,
                                                                IRepositoryProvider repositoryProvider)
    {
        // Both arguments are passed through unchanged, in the order received.
        return new WorkflowDeveloperTools(workflowManager, repositoryProvider);
    }

    /// <inheritdoc cref="IDependencyFactory.CreateWorkflowEnvironmentManager"/>
    public IWorkflowEnvironmentManager CreateWorkflowEnvironmentManager(IRepositoryProvider repositoryProvider)
    {
        // Like the jobs manager, this is built only from the repository provider passed in.
        return new WorkflowEnvironmentManager(repositoryProvider);
    }
}
