/*
 * Workflow engine settings stored as JSON, holding SQL connection details. The base settings
 * container gets a provider, either passed in directly or a JsonConfigurationSettingsProvider
 * wrapping a storage. Connector is not serialized: it is built from the five stored properties on
 * each read and copied back onto them on each write.
 */
using System.ComponentModel;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VELMELIA.WorkflowEngine.Common
{
    internal sealed class WorkflowEngineSettingsJson: SettingsContainerBase, IWorkflowEngineSettings
    {
        public WorkflowEngineSettingsJson(IConfigurationSettingsProvider settingsProvider)
        : base(settingsProvider)
        {
            // Does not require any memberwise initialization.
        }

        public WorkflowEngineSettingsJson(IConfigurationStorage storage)
        : this(new JsonConfigurationSettingsProvider(storage))
        {
            // Does not require any memberwise initialization.
        }

        private WorkflowEngineSettingsJson()
        {
            // Does not require any memberwise initialization.
        }

        /// <summary>
        /// Populate fills a missing JSON value with the DefaultValue, and StringEnumConverter
        /// writes the enum by name instead of by number.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(default(SqlAuthenticationMode))]
        public SqlAuthenticationMode AuthMode { get; set; }

        [JsonIgnore]
        public DbConnector Connector
        {
            // Each read creates a new DbConnector, so the settings change only through the setter
            // or the individual properties.
            get => new(Server, Database, Login, Password, AuthMode);
            set
            {
                Database = value.Database;
                AuthMode = value.AuthMode;
                Login = value.Login;
                Password = value.Password;
                Server = value.Server;
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string Database { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string Login { get; set; }

        /// <summary>
        /// Passes through an AES-based converter instead of being stored as plain text. Unlike the
        /// other strings, it has no Populate default.
        /// </summary>
        [JsonConverter(typeof(EncryptionJsonConverter<AesEncryptor>))]
        public string Password { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue("")]
        public string Server { get; set; }
    }
}
