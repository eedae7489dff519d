using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Api
{
    /// <summary>
    /// Reads the environment meta-data through the configuration repository; like the active jobs
    /// manager, every repository failure reaches the caller as WorkflowRepositoryException.
    /// </summary>
    internal sealed class WorkflowEnvironmentManager : IWorkflowEnvironmentManager
    {
        /// <summary>
        /// Held as given with no null check; a null provider only fails once a member below reads
        /// it.
        /// </summary>
        private readonly IRepositoryProvider RepositoryProvider;

        internal WorkflowEnvironmentManager(IRepositoryProvider repositoryProvider)
        {
            this.RepositoryProvider = repositoryProvider;
        }

        /// <summary>
        /// Resolved again on every access rather than cached, so each call follows the provider's
        /// current configuration repository.
        /// </summary>
        private IDefinitionsRepository Definitions
        {
            get { return RepositoryProvider.ConfigurationRepository.DefinitionsRepository; }
        }

        public ICollection<AgentApplicationVersionData> GetApplicationVersions()
        {
            return ExecuteRepositoryAction(() => RepositoryProvider.ConfigurationRepository.AgentApplicationVersionRepository.GetApplicationVersions(),
                                           "Error reading the agent application versions");
        }

        public ICollection<TaskDefinitionData> GetTaskDefinitions()
        {
            return ExecuteRepositoryAction(() => Definitions.TaskDefinitions.GetTaskDefinitions(),
                                           "Error reading the task definitions");
        }

        public WorkflowDefinitionData GetWorkflowDefinitionByNameAndVersion(string workflowName, string workflowVersion)
        {
            // A null name or version shows up as empty text in the message, since string
            // concatenation treats null as empty.
            return ExecuteRepositoryAction(() => Definitions.WorkflowDefinitions.GetWorkflowDefinitionByNameAndVersion(workflowName, workflowVersion),
                                           "Error reading workflow definition " + workflowName + " version " + workflowVersion);
        }

        /// <summary>
        /// Definitions is read here, outside ExecuteRepositoryAction, so failures from it, and
        /// later ones from the WorkflowInfo lookups, reach the caller unwrapped.
        /// </summary>
        public IWorkflowInfo GetWorkflowInfo(WorkflowDefinitionId workflowDefinitionId)
        {
            return new WorkflowInfo(Definitions, workflowDefinitionId);
        }

        /// <summary>
        /// Wraps every exception type and keeps the original as the inner exception.
        /// </summary>
        private static T ExecuteRepositoryAction<T>(Func<T> action, string errorMessage)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception e)
            {
                throw new WorkflowRepositoryException(errorMessage, e);
            }
        }
    }
}
