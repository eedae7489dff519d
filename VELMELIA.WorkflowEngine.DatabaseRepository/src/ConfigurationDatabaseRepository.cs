/*
 * Gathers the configuration repositories behind one object, building each over the same query
 * executor and audit log, and reads every section through them to assemble a full workflow engine
 * configuration. The definitions repository reuses the agent version repository built here rather
 * than making its own, so both views share one instance.
 */
using System.Collections.Generic;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class ConfigurationDatabaseRepository : IConfigurationRepository
    {
        internal ConfigurationDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
        {
            AgentApplicationVersionRepository = new AgentApplicationVersionDatabaseRepository(qex, auditLogRepository);
            BrokerInstanceRepository = new BrokerInstanceDatabaseRepository(qex, auditLogRepository);
            DefinitionsRepository = new DefinitionsDatabaseRepository(qex, AgentApplicationVersionRepository, auditLogRepository);
            GeneralSettingsRepository = new GeneralSettingsDatabaseRepository(qex, auditLogRepository);
            ServerConfigurationRepository = new ServerConfigurationDatabaseRepository(qex, auditLogRepository);
            TaskConfigurationRepository = new TaskConfigurationDatabaseRepository(qex, auditLogRepository);
        }

        public IAgentApplicationVersionRepository AgentApplicationVersionRepository { get; }

        public IBrokerInstanceRepository BrokerInstanceRepository { get; }

        public IDefinitionsRepository DefinitionsRepository { get; }

        public IGeneralSettingsRepository GeneralSettingsRepository { get; }

        public IServerConfigurationRepository ServerConfigurationRepository { get; }

        public ITaskConfigurationRepository TaskConfigurationRepository { get; }

        /// <summary>
        /// Each section is read in turn through its own repository. The constructor takes the
        /// server configurations before the task configuration, which is the reverse of the order
        /// they are read here, so keep the argument order as written when editing.
        /// </summary>
        public WorkflowEngineConfiguration GetAllWorkflowEngineConfigurationSettings()
        {
            ICollection<BrokerInstanceInfo> brokerInstanceConfigurations = BrokerInstanceRepository.GetBrokerInstances();
            ICollection<AgentApplicationVersionData> agentVersions = AgentApplicationVersionRepository.GetApplicationVersions();
            DefinitionConfiguration workflowDefinitions = DefinitionsRepository.GetDefinitions();
            GeneralConfigurationSettings generalConfiguration = GeneralSettingsRepository.GetGeneralSettings();
            TaskConfigurationData taskConfiguration = TaskConfigurationRepository.GetTaskConfigurationSettings();
            ServerConfigurations serverConfigurations = ServerConfigurationRepository.GetServerConfiguration();

            return new WorkflowEngineConfiguration(brokerInstanceConfigurations, agentVersions, workflowDefinitions, generalConfiguration,
                serverConfigurations, taskConfiguration);
        }
    }
}
