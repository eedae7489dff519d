/*
 * Holds the default broker port as text and the location of the engine settings file.
 */
using System;
using System.IO;

namespace VELMELIA.WorkflowEngine.Common
{
    public static class WorkflowEnginePaths
    {
        public const string DefaultBrokerPortNumber = "48301";

        static WorkflowEnginePaths()
        {
            // Builds the default path from the machine-wide application data folder, the company
            // name, a WorkflowEngine folder and broker.json. The public static setter can later
            // replace it.
            WorkflowEngineSettingsConfigurationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VELMELIA.GenUtils.GlobalNames.CompanyName, "WorkflowEngine", WorkflowEngineSettingsFilename);
        }

        /// <summary>
        /// Workflow Engine Settings File
        /// </summary>
        public static string WorkflowEngineSettingsConfigurationFile { get; set; }

        /// <summary>
        /// Workflow Engine Settings File Name
        /// </summary>
        public static string WorkflowEngineSettingsFilename { get => "broker.json"; }
    }
}
