/*
 * Groups the six configuration sub-repositories and offers one call that returns all configuration
 * as a single WorkflowEngineConfiguration snapshot.
 */
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IConfigurationRepository
    {
        IAgentApplicationVersionRepository AgentApplicationVersionRepository { get; }

        IBrokerInstanceRepository BrokerInstanceRepository { get; }

        IDefinitionsRepository DefinitionsRepository { get; }

        IGeneralSettingsRepository GeneralSettingsRepository { get; }

        IServerConfigurationRepository ServerConfigurationRepository { get; }

        ITaskConfigurationRepository TaskConfigurationRepository { get; }

        /// <summary>
        /// WorkflowEngineConfigurationProvider calls this on every refresh and keeps its previous
        /// snapshot when the call throws.
        /// </summary>
        WorkflowEngineConfiguration GetAllWorkflowEngineConfigurationSettings();
    }
}
