namespace IXVARO.EdaCommon.Configuration;

using VELMELIA.GenUtils.Encryption;

/// <summary>
/// CommonIni.Create takes this interface and reads its app settings defaults through
/// GetIxvaroAppConfig.
/// </summary>
public interface IConfigurationSettingsFactory
{
	ICommonSettings GetCommonConfig(IEncryptor encryptor);

	ICommonSettings GetCommonConfig(string fileName, IEncryptor encryptor, bool forceReload);

	IIxvaroAppSettings GetIxvaroAppConfig();

	IIxvaroSystemSettings GetIxvaroSystemConfig();

	IProjectSettings GetProjectConfig(string fileName);

	IProjectSettings GetProjectConfig(string fileName, IEncryptor encryptor);
}
