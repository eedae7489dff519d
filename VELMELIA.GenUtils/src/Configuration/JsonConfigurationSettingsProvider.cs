using Newtonsoft.Json;

namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Keeps a settings container as indented JSON in its storage. The JSON attributes of the
    /// container's properties (defaults, converters, ignores) decide what is written and read.
    /// </summary>
    public class JsonConfigurationSettingsProvider : IConfigurationSettingsProvider
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Formatting = Formatting.Indented,
        };

        private readonly IConfigurationStorage Storage;

        public JsonConfigurationSettingsProvider(IConfigurationStorage storage)
        {
            Storage = storage;
        }

        public JsonConfigurationSettingsProvider(string filePath) : this(new FileConfigurationStorage(filePath))
        {
        }

        public T GetConfigurationSettings<T>() where T : SettingsContainerBase
        {
            var content = Storage.Read();
            // Empty storage reads as an empty object, so every property gets its default.
            var settings = JsonConvert.DeserializeObject<T>(string.IsNullOrWhiteSpace(content) ? "{}" : content, SerializerSettings);
            settings.SettingsProvider = this;
            return settings;
        }

        public void SaveConfigurationSettings(SettingsContainerBase settings)
        {
            Storage.Write(JsonConvert.SerializeObject(settings, SerializerSettings));
        }
    }
}
