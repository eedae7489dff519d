namespace Relativity.Logging
{
    /// <summary>
    /// Contains constant values used in logging
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Name of the property holding AppDomain friendly name
        /// </summary>
        public const string APP_DOMAIN = "AppDomain";

        /// <summary>
        /// Name of the property holding call line number
        /// </summary>
        public const string LINE_NUMBER = "Line";

        /// <summary>
        /// Name of the property holding caller name
        /// </summary>
        public const string CALLER_NAME = "Caller";

        /// <summary>
        /// Name of the property holding application name
        /// </summary>
        public const string APPLICATION = "Application";

        /// <summary>
        /// Name of the property holding a system name
        /// </summary>
        public const string SYSTEM = "System";

        /// <summary>
        /// Name of the property holding a subsystem name
        /// </summary>
        public const string SUB_SYSTEM = "SubSystem";

        /// <summary>
        /// App.config key for log configuration file path
        /// </summary>
        public const string APP_SETTING_CONFIG_FILE_KEY = "LogConfigurationFilePath";

        /// <summary>
        /// Default file name for logger configuration documents
        /// </summary>
        public const string DEFAULT_CONFIG_NAME = "LogConfig.xml";

        /// <summary>
        /// Name of the logger options key
        /// </summary>
        public const string LOGGER_OPTIONS = "LoggerOptions";

        /// <summary>
        /// Name of an internal logger key
        /// </summary>
        public const string LOG_CONFIGURATION = "LogConfiguration";
    }
}
