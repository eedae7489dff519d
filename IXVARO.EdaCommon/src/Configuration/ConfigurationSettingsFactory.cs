namespace IXVARO.EdaCommon.Configuration;

using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using IXVARO.EdaCommon.Encryption;

/// <summary>
/// Opens the settings files through the INI configuration provider of GenUtils.
/// </summary>
public class ConfigurationSettingsFactory : IConfigurationSettingsFactory
{
	public static ConfigurationSettingsFactory Instance { get; } = new ConfigurationSettingsFactory();

	public ICommonSettings GetCommonConfig(IEncryptor encryptor)
	{
		return this.GetCommonConfig(Paths.CommonSettingsIniFile, encryptor, false);
	}

	public ICommonSettings GetCommonConfig(string fileName, IEncryptor encryptor, bool forceReload)
	{
		return CommonIni.Create(fileName, encryptor, new FileConfigurationFactory(), this, forceReload);
	}

	public IIxvaroAppSettings GetIxvaroAppConfig()
	{
		return new IxvaroAppIni(Paths.IxvaroAppIniFile, new Encryptor(), new FileConfigurationFactory());
	}

	// The system settings are the [Path] section of the same file as the application settings.
	public IIxvaroSystemSettings GetIxvaroSystemConfig()
	{
		return new IxvaroAppIni(Paths.IxvaroAppIniFile, new Encryptor(), new FileConfigurationFactory());
	}

	// The OCR engine's own settings are the [ABBYY] section of the application settings file.
	public IIxvaroAbbyySettings GetIxvaroAbbyyConfig()
	{
		return new IxvaroAbbyyIni(Paths.IxvaroAppIniFile, new Encryptor(), new FileConfigurationFactory());
	}

	public IProjectSettings GetProjectConfig(string fileName)
	{
		return this.GetProjectConfig(fileName, new Encryptor());
	}

	public IProjectSettings GetProjectConfig(string fileName, IEncryptor encryptor)
	{
		return new ProjectIni(fileName, encryptor, new FileConfigurationFactory());
	}

	public EdaCaseIni CreateEdaCaseSettings(string fileName, IEncryptor encryptor)
	{
		return new EdaCaseIni(fileName, encryptor, new FileConfigurationFactory());
	}
}
