namespace IXVARO.EdaCommon.Configuration;

using System.IO;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;

/// <summary>
/// Reads a case's project.ini. The password stays encrypted in the file and in memory; only
/// GetPassword decrypts it.
/// </summary>
public class ProjectIni : IProjectSettings, IConfigurationSettingsContainer
{
	private const string DatabaseSection = "Database";
	private const string OptionsSection = "Options";

	private readonly IEncryptor Encryptor;
	private readonly IConfigurationProvider ConfigurationProvider;

	public ProjectIni(string filePath, IEncryptor encryptor, IFileConfigurationFactory fileConfigurationFactory)
	{
		this.StoragePath = filePath;
		this.Encryptor = encryptor;
		this.ConfigurationProvider = fileConfigurationFactory.CreateIniConfigurationProvider(filePath, encryptor, this);
		// Load is skipped when the file is absent. The provider is still created, so Save has
		// filePath to write to.
		if (File.Exists(filePath))
		{
			this.ConfigurationProvider.Load();
		}
	}

	public string StoragePath { get; }

	/// <summary>
	/// With no value in the file, the engine type is DatabaseEngine.None.
	/// </summary>
	[IniField(DatabaseSection, DatabaseEngine.None)]
	public DatabaseEngine EngineType { get; set; }

	[IniField(DatabaseSection, "")]
	public string Server { get; set; }

	[IniField(DatabaseSection, "")]
	public string Name { get; set; }

	[IniField(DatabaseSection, "")]
	public string Username { get; set; }

	/// <summary>
	/// Private, and it holds the encrypted text exactly as stored. The plain password is only
	/// returned by GetPassword.
	/// </summary>
	[IniField(DatabaseSection, "")]
	private string Password { get; set; }

	/// <summary>
	/// With no value in the file, the case uses Windows authentication.
	/// </summary>
	[IniField(DatabaseSection, true)]
	public bool UseWindowsAuthentication { get; set; }

	[IniField(OptionsSection, "")]
	public string Client { get; set; }

	[IniField(OptionsSection, "")]
	public string Description { get; set; }

	[IniField(OptionsSection, false)]
	public bool UseLegacyOcrMode { get; set; }

	[IniField(OptionsSection, false)]
	public bool UpdateDeduplicationStatus { get; set; }

	/// <summary>
	/// The engine that processes the case's documents (set when a case changes engine).
	/// </summary>
	[IniField(OptionsSection, IxvaroProcessingEngine.None)]
	public IxvaroProcessingEngine ProcessingEngineType { get; set; }

	public string GetPassword()
	{
		// Decrypts on each call through the constructor's encryptor. The result is not kept.
		return this.Encryptor.Decrypt(this.Password);
	}

	public void SetPassword(string password)
	{
		// Only the encrypted form is assigned. The file gets it on Save.
		this.Password = this.Encryptor.Encrypt(password);
	}

	public void Save()
	{
		this.ConfigurationProvider.Save();
	}
}
