using System;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.DatabaseRepository;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Helper methods for concrete implementations
    /// </summary>
    internal static class WorkflowEngineHelper
    {
        /// <summary>
        /// Gets or sets the dependency factory.
        /// </summary>
        /// <value>The dependency factory.</value>
        internal static IDependencyFactory DependencyFactory { get; set; } = new DependencyFactory();

        /// <summary>
        /// Gets the repository database connector.
        /// </summary>
        /// <returns>DbConnector.</returns>
        /// <exception cref="WorkflowRepositoryException">Error encountered when trying to get the WorkflowEngineSettings from the repository.</exception>
        internal static DbConnector GetRepositoryDbConnector()
        {
            // Passing true reads the settings back from the saved configuration, so the connector
            // reflects what was last saved to the local file.
            return WorkflowEngineHelper.GetWorkflowEngineSettings(true).Connector;
        }

        /// <summary>
        /// Gets the repository provider.
        /// </summary>
        /// <param name="repositoryConnector">The database repository connector.</param>
        /// <returns>IDatabaseRepositoryProvider.</returns>
        /// <exception cref="InvalidRepositoryConnectorException">Repository connector is empty.</exception>
        internal static IDatabaseRepositoryProvider GetRepositoryProvider(DbConnector repositoryConnector)
        {
            // An empty connector is rejected here so that every caller fails with the same
            // exception before any database work starts.
            if (repositoryConnector.IsEmpty())
                throw new InvalidRepositoryConnectorException("Repository connector is empty.");

            // Creation goes through the replaceable factory, so tests can swap the static
            // DependencyFactory to supply a different provider.
            return WorkflowEngineHelper.DependencyFactory.CreateDatabaseRepositoryProvider(repositoryConnector);
        }

        /// <summary>
        /// Gets the workflow engine settings.
        /// </summary>
        /// <param name="createFromStorage">if set to <c>true</c> [create from storage].</param>
        /// <returns>IWorkflowEngineSettings.</returns>
        /// <exception cref="WorkflowRepositoryException">Error encountered when trying to get the WorkflowEngineSettings from the repository.</exception>
        internal static IWorkflowEngineSettings GetWorkflowEngineSettings(bool createFromStorage = true)
        {
            var configFactory = WorkflowEngineHelper.DependencyFactory.CreateConfigurationFactory();
            try
            {
                // Any failure in loading, whatever its type, is wrapped so callers only need to
                // handle WorkflowRepositoryException.
                var settings = configFactory.GetWorkflowEngineSettings(createFromStorage);
                return settings;
            }
            catch (Exception e)
            {
                throw new WorkflowRepositoryException("Error encountered when trying to get the WorkflowEngineSettings from the repository.", e);
            }
        }
    }
}
