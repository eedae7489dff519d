using Newtonsoft.Json;

namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Base of the settings classes that their provider serializes; Save writes the current
    /// values back through the provider that made or loaded the object.
    /// </summary>
    public abstract class SettingsContainerBase : IConfigurationSettingsContainer
    {
        protected SettingsContainerBase(IConfigurationSettingsProvider settingsProvider)
        {
            SettingsProvider = settingsProvider;
        }

        protected SettingsContainerBase()
        {
        }

        [JsonIgnore]
        internal IConfigurationSettingsProvider SettingsProvider { get; set; }

        public void Save()
        {
            if (SettingsProvider == null)
            {
                throw new System.InvalidOperationException($"{GetType().Name} has no settings provider to save through.");
            }

            SettingsProvider.SaveConfigurationSettings(this);
        }
    }
}
