/*
 * Reads the engine's general settings from a string-to-string dictionary and turns them into typed
 * values. Every property looks up its key each time it is read, so changes to the dictionary show
 * up right away. Integer settings fall back to a fixed default when the key is missing, its value
 * is null, or the text does not parse as an int; string settings fall back to an empty string.
 */
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Common
{
    public sealed class GeneralConfigurationSettings
    {
        public const string BrokerJobSearchRefreshTimerSecondsKey = "BrokerJobSearchRefreshTimerSeconds";
        public const string BrokerLoggingLevelKey = "BrokerLoggingLevel";
        public const string BrokerPortNumberKey = "BrokerPortNumber";
        public const string BrokerStatusMonitorRefreshTimerSecondsKey = "BrokerStatusMonitorRefreshTimerSeconds";
        public const string ConfigurationRefreshSecondsKey = "ConfigurationRefreshSeconds";
        public const string DatabaseCommandTimeoutKey = "DatabaseCommandTimeout";
        public const string MaximumQueuedSecondsKey = "MaximumQueuedSeconds";
        public const string MultipleInstancesRefreshThresholdSecondsKey = "MultipleInstancesRefreshThresholdSeconds";
        public const string ServerLoggingLevelKey = "ServerLoggingLevel";
        public const string ServerRemotePortNumberKey = "ServerRemotePortNumber";
        public const string ServerStatusUpdateSecondsKey = "ServerStatusUpdateSeconds";
        /// <summary>
        /// The stored key text is "ServerUnresponsiveTimeSeconds", which differs from the
        /// constant's name, so lookups must go through this constant and not a name built from the
        /// property.
        /// </summary>
        public const string ServerUnresponsiveThresholdSecondsKey = "ServerUnresponsiveTimeSeconds";
        public const string TaskInstanceUnresponsiveThresholdSecondsKey = "TaskInstanceUnresponsiveThresholdSeconds";
        public const string WorkflowDataSchemaVersionKey = "WorkflowDataSchemaVersion";
        /// <summary>
        /// Defaults in seconds, used only when the matching key is absent or unparsable; an
        /// explicit value such as 0 or a negative number parses and is returned as is.
        /// </summary>
        private const int BrokerJobSearchRefreshTimerSecondsDefaultValue = 5;
        private const int BrokerStatusMonitorRefreshTimerSecondsDefaultValue = 30;
        private const int ConfigurationRefreshSecondsDefaultValue = 30;
        private const int DatabaseCommandTimeoutDefaultValue = 20;
        private const int MaximumQueuedSecondsDefaultValue = 240;
        private const int MultipleInstancesRefreshThresholdSecondsDefaultValue = 15;
        private const int ServerStatusUpdateSecondsDefaultValue = 30;
        private const int ServerUnresponsiveThresholdSecondsDefaultValue = 180;
        private const int TaskInstanceUnresponsiveThresholdSecondsDefaultValue = 120;

        /// <summary>
        /// Keeps the given dictionary reference rather than a copy, so later edits to it change
        /// what the properties return.
        /// </summary>
        public GeneralConfigurationSettings(IDictionary<string, string> generalSettings)
        {
            GeneralSettings = generalSettings;
        }

        public int BrokerJobSearchRefreshTimer =>
            GetGeneralSettingValueAsInt(BrokerJobSearchRefreshTimerSecondsKey, BrokerJobSearchRefreshTimerSecondsDefaultValue);

        /// <summary>
        /// The logging levels and port numbers are returned as raw text, with an empty string when
        /// the key is absent.
        /// </summary>
        public string BrokerLoggingLevel => GetGeneralSettingValue(BrokerLoggingLevelKey);

        public string BrokerPortNumber => GetGeneralSettingValue(BrokerPortNumberKey);

        public int BrokerStatusMonitorRefreshTimerSeconds =>
            GetGeneralSettingValueAsInt(
                BrokerStatusMonitorRefreshTimerSecondsKey, BrokerStatusMonitorRefreshTimerSecondsDefaultValue);

        public int ConfigurationRefreshSeconds =>
            GetGeneralSettingValueAsInt(ConfigurationRefreshSecondsKey,
                ConfigurationRefreshSecondsDefaultValue);

        public int DatabaseCommandTimeoutSeconds =>
            GetGeneralSettingValueAsInt(DatabaseCommandTimeoutKey, DatabaseCommandTimeoutDefaultValue);

        public IDictionary<string, string> GeneralSettings { get; }

        public int MaximumQueuedSeconds =>
            GetGeneralSettingValueAsInt(MaximumQueuedSecondsKey, MaximumQueuedSecondsDefaultValue);

        public int MultipleInstancesDesiredRefreshThresholdSeconds => GetGeneralSettingValueAsInt(
            MultipleInstancesRefreshThresholdSecondsKey, MultipleInstancesRefreshThresholdSecondsDefaultValue);

        public string ServerLoggingLevel => GetGeneralSettingValue(ServerLoggingLevelKey);

        public string ServerRemotePortNumber => GetGeneralSettingValue(ServerRemotePortNumberKey);

        public int ServerStatusUpdateSeconds =>
            GetGeneralSettingValueAsInt(ServerStatusUpdateSecondsKey,
                ServerStatusUpdateSecondsDefaultValue);

        public int ServerUnresponsiveThresholdSeconds =>
            GetGeneralSettingValueAsInt(ServerUnresponsiveThresholdSecondsKey, ServerUnresponsiveThresholdSecondsDefaultValue);

        public int TaskInstanceUnresponsiveThresholdSeconds =>
            GetGeneralSettingValueAsInt(TaskInstanceUnresponsiveThresholdSecondsKey, TaskInstanceUnresponsiveThresholdSecondsDefaultValue);

        /// <summary>
        /// Has no default of its own, so a missing or unparsable schema version reads as 0.
        /// </summary>
        public int WorkflowDataSchemaVersion => GetGeneralSettingValueAsInt(WorkflowDataSchemaVersionKey);

        /// <summary>
        /// Both a missing key and a key mapped to null give an empty string, which callers can
        /// treat as "not set".
        /// </summary>
        private string GetGeneralSettingValue(string keyString)
        {
            string value;
            if (GeneralSettings.TryGetValue(keyString, out value))
            {
                return value ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// int.TryParse allows surrounding whitespace and a sign, so " 45 " gives 45 and "-5" gives
        /// -5. An empty string, "abc" or a number past Int32's range gives defaultValue instead.
        /// </summary>
        private int GetGeneralSettingValueAsInt(string keyString, int defaultValue = 0)
        {
            if (int.TryParse(GetGeneralSettingValue(keyString), out var value))
            {
                return value;
            }

            return defaultValue;
        }
    }
}
