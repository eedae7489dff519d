/*
 * Holds the processing type and the connected EDA environment that the root objects read, and
 * configures process-wide logging when it is constructed. The constructor stores both values
 * before calling InitializeLogging, so each new environment replaces the default target on
 * Log.Logger for all code that shares it.
 */
using System.Configuration;
using VELMELIA.Logging;
using EdaIntegrationContract.Case;
using IXVARO.Eda.Models;

namespace Ixvaro.EdaIntegration
{
    internal class ApiEnvironment
    {
        public ApiEnvironment(CaseProcessingType processingType, IEdaEnvironment edaEnvironment)
        {
            ProcessingType = processingType;
            EdaEnvironment = edaEnvironment;
            InitializeLogging();
        }

        public IEdaEnvironment EdaEnvironment { get; }
        public CaseProcessingType ProcessingType { get; }

        private string GetAppConfigSetting(string key)
        {
            try
            {
                // A missing key gives null, which becomes an empty string, and a config file that
                // fails to load also gives an empty string, so callers never see null or a
                // configuration exception.
                return ConfigurationManager.AppSettings[key] ?? string.Empty;
            }
            catch (ConfigurationErrorsException)
            {
                return string.Empty;
            }
        }

        private void InitializeLogging()
        {
            // Info is passed to ConvertToLogLevel as the fallback level.
            var loggingLevel = Log.ConvertToLogLevel(GetAppConfigSetting("LogLevel"), LogLevel.Info);

            //Initialize NLog logging target
            var nLogTarget = new NLogLogTarget
            {
                LoggingLevel = loggingLevel
            };
            Log.Logger.Default = nLogTarget;
            // The same target instance is stored both as the default and under a fixed name, so
            // both lookups reach one object.
            Log.Logger["DefaultNLogTarget"] = nLogTarget;
        }
    }
}
