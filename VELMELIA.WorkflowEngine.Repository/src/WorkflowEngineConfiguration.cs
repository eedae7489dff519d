/*
 * Immutable snapshot of all engine configuration. It is the return type of
 * IConfigurationRepository.GetAllWorkflowEngineConfigurationSettings and is handed out by
 * WorkflowEngineConfigurationProvider. The six parts are stored as given, with no null checks.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Repository
{
    public sealed class WorkflowEngineConfiguration
    {
        public WorkflowEngineConfiguration(
            ICollection<BrokerInstanceInfo> brokerInstances,
            ICollection<AgentApplicationVersionData> agentApplicationVersions,
            DefinitionConfiguration definitions,
            GeneralConfigurationSettings generalConfigurationSettings,
            ServerConfigurations serverConfiguration,
            TaskConfigurationData taskConfigurationData)
        {
            // Only references are kept, so later changes to a passed collection show through this
            // snapshot's getters.
            this.BrokerInstances = brokerInstances;
            this.AgentApplicationVersions = agentApplicationVersions;
            this.Definitions = definitions;
            this.GeneralSettings = generalConfigurationSettings;
            this.ServerConfiguration = serverConfiguration;
            this.TaskConfigurationSettings = taskConfigurationData;
        }

        public ICollection<AgentApplicationVersionData> AgentApplicationVersions { get; }
        public ICollection<BrokerInstanceInfo> BrokerInstances { get; }
        public DefinitionConfiguration Definitions { get; }
        /// <summary>
        /// WorkflowEngineConfigurationProvider reads ConfigurationRefreshSeconds from here, so a
        /// snapshot used there needs non-null settings.
        /// </summary>
        public GeneralConfigurationSettings GeneralSettings { get; }
        public ServerConfigurations ServerConfiguration { get; }
        public TaskConfigurationData TaskConfigurationSettings { get; }
    }
}
