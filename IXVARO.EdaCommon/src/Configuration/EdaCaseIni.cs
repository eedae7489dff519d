namespace IXVARO.EdaCommon.Configuration;

using System.IO;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;

/// <summary>
/// The case ini written into a case folder: the case's database connection and listing fields.
/// The password is kept encrypted in the file.
/// </summary>
public class EdaCaseIni : IConfigurationSettingsContainer
{
	private const string DatabaseSection = "Database";
	private const string CaseSection = "Case";

	private readonly IEncryptor Encryptor;
	private readonly IConfigurationProvider ConfigurationProvider;

	public EdaCaseIni(string filePath, IEncryptor encryptor, IFileConfigurationFactory fileConfigurationFactory)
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

	[IniField(DatabaseSection, "")]
	public string Server { get; set; }

	[IniField(DatabaseSection, "")]
	public string Database { get; set; }

	/// <summary>
	/// With no value in the file, the case uses Windows authentication.
	/// </summary>
	[IniField(DatabaseSection, SqlAuthenticationMode.Windows)]
	public SqlAuthenticationMode AuthMode { get; set; }

	[IniField(DatabaseSection, "")]
	public string Login { get; set; }

	/// <summary>
	/// Private, and it holds only the encrypted text. The plain Password property has no IniField,
	/// so it is never written as is.
	/// </summary>
	[IniField(DatabaseSection, "")]
	private string EncryptedPassword { get; set; }

	public string Password
	{
		// Decrypts on every get. Nothing decrypted is kept on the object.
		get => this.Encryptor.Decrypt(this.EncryptedPassword);
		// Each set encrypts the new value through the encryptor given to the constructor.
		set => this.EncryptedPassword = this.Encryptor.Encrypt(value);
	}

	[IniField(CaseSection, "")]
	public string Name { get; set; }

	[IniField(CaseSection, "")]
	public string Client { get; set; }

	[IniField(CaseSection, "")]
	public string Matter { get; set; }

	[IniField(CaseSection, true)]
	public bool Active { get; set; }

	[IniField(CaseSection, "")]
	public string Description { get; set; }

	public void Save()
	{
		this.ConfigurationProvider.Save();
	}
}
