/*
 * Creates workflow engine settings from the JSON file at
 * WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile, with one shared factory available
 * through Instance.
 */
using VELMELIA.GenUtils.Configuration;

namespace VELMELIA.WorkflowEngine.Common
{
    public class ConfigurationFactory: IConfigurationFactory
    {
        public static IConfigurationFactory Instance { get; } = new ConfigurationFactory();

        public IWorkflowEngineSettings GetWorkflowEngineSettings(bool createFromStorage = true)
        {
            var jsonConfigProvider = new JsonConfigurationSettingsProvider(
                WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile);
            // True returns the settings that GetConfigurationSettings produces; false builds a new
            // WorkflowEngineSettingsJson around the provider instead.
            return createFromStorage
                ? jsonConfigProvider.GetConfigurationSettings<WorkflowEngineSettingsJson>()
                : new WorkflowEngineSettingsJson(jsonConfigProvider);
        }
    }
}
