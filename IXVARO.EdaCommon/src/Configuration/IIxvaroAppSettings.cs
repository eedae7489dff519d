namespace IXVARO.EdaCommon.Configuration;

/// <summary>
/// The IXVARO application settings file whose database values seed the common settings defaults.
/// </summary>
public interface IIxvaroAppSettings
{
	bool? IntegratedSecurity { get; }
	string Server { get; }

	bool IniFileExists();
}
