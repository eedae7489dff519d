namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// An object whose properties are loaded from a settings file and written back by Save.
    /// </summary>
    public interface IConfigurationSettingsContainer
    {
        void Save();
    }
}
