using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Windows;

namespace VELMELIA.GenUtils.Configuration
{
    public class FileConfigurationFactory : IFileConfigurationFactory
    {
        /// <summary>
        /// Each call builds a new IniHandler on path, so providers never share a handler.
        /// </summary>
        public IConfigurationProvider CreateIniConfigurationProvider(string path, IEncryptor encryptor, IConfigurationSettingsContainer settingsContainer)
            => new IniConfigurationProvider(new IniHandler(path), encryptor, settingsContainer);
    }
}
