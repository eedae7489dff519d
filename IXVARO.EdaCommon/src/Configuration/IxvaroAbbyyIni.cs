namespace IXVARO.EdaCommon.Configuration;

using System.IO;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;

/// <summary>
/// Reads the [ABBYY] section of the IXVARO application settings file (ixvaro50.ini).
/// </summary>
public class IxvaroAbbyyIni : IIxvaroAbbyySettings, IConfigurationSettingsContainer
{
	private const string AbbyySection = "ABBYY";

	private readonly string FilePath;
	private readonly IConfigurationProvider ConfigurationProvider;

	/// <summary>
	/// Reads the same file as IxvaroAppIni, but only the [ABBYY] section.
	/// </summary>
	public IxvaroAbbyyIni(string filePath, IEncryptor encryptor, IFileConfigurationFactory fileConfigurationFactory)
	{
		this.FilePath = filePath;
		this.ConfigurationProvider = fileConfigurationFactory.CreateIniConfigurationProvider(filePath, encryptor, this);
		// When the file is missing, Engine11 is not loaded. Callers can check IniFileExists.
		if (this.IniFileExists())
		{
			this.ConfigurationProvider.Load();
		}
	}

	[IniField(AbbyySection, "")]
	public string Engine11 { get; set; }

	/// <summary>
	/// Checks the disk on every call, so the answer can differ from the one at construction.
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
