namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Reads a settings container from its storage and writes it back.
    /// </summary>
    public interface IConfigurationSettingsProvider
    {
        /// <summary>
        /// The stored settings; values the storage lacks keep their defaults.
        /// </summary>
        T GetConfigurationSettings<T>() where T : SettingsContainerBase;

        void SaveConfigurationSettings(SettingsContainerBase settings);
    }
}
