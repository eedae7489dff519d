namespace IXVARO.EdaCommon.Configuration;

using System.IO;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;

/// <summary>
/// Reads the database values and the install folder of the IXVARO application settings file
/// (ixvaro50.ini).
/// </summary>
public class IxvaroAppIni : IIxvaroAppSettings, IIxvaroSystemSettings, IConfigurationSettingsContainer
{
	private const string DatabaseSection = "Database";
	private const string PathSection = "Path";

	private readonly string FilePath;
	private readonly IConfigurationProvider ConfigurationProvider;

	/// <summary>
	/// Serves both the app and the system settings, so a single object reads both [Database] and
	/// [Path].
	/// </summary>
	public IxvaroAppIni(string filePath, IEncryptor encryptor, IFileConfigurationFactory fileConfigurationFactory)
	{
		this.FilePath = filePath;
		this.ConfigurationProvider = fileConfigurationFactory.CreateIniConfigurationProvider(filePath, encryptor, this);
		if (this.IniFileExists())
		{
			this.ConfigurationProvider.Load();
		}
	}

	/// <summary>
	/// The null default keeps "not set" apart from false. CommonIni picks Windows authentication
	/// for both null and true.
	/// </summary>
	[IniField(DatabaseSection, null)]
	public bool? IntegratedSecurity { get; set; }

	[IniField(DatabaseSection, "")]
	public string Server { get; set; }

	[IniField(PathSection, "")]
	public string Install { get; set; }

	[IniField(PathSection, "")]
	public string Engine { get; set; }

	[IniField(PathSection, "")]
	public string Engine11 { get; set; }

	/// <summary>
	/// Checks the disk on every call. The constructor loads only if this returns true.
	/// </summary>
	public bool IniFileExists()
	{
		return File.Exists(this.FilePath);
	}

	public void Save()
	{
		this.ConfigurationProvider.Save();
	}
}
