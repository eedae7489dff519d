using VELMELIA.GenUtils.Encryption;

namespace VELMELIA.GenUtils.Configuration
{
    public interface IFileConfigurationFactory
    {
        /// <summary>
        /// A provider that maps the container's [IniField] properties onto the INI file at path;
        /// Protected fields go through encryptor (stored as they are when it is null).
        /// </summary>
        IConfigurationProvider CreateIniConfigurationProvider(string path, IEncryptor encryptor, IConfigurationSettingsContainer settingsContainer);
    }
}
