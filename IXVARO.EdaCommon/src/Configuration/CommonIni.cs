/*
 * Loads the common settings from an INI file through a configuration provider that binds the
 * IniField properties below, then fills some still-unset database values from the IXVARO app
 * config. Instances are made only through the Create overloads, which all funnel into the
 * five-argument one and keep one instance per encryptor type name plus file path in a static
 * cache. MgmtDbConnector packs and unpacks the five MgmtDb properties, and Save writes the current
 * property values back through the same provider built in the constructor.
 */
namespace IXVARO.EdaCommon.Configuration;

using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon.Encryption;
using System.Collections.Generic;

public class CommonIni : ICommonSettings, IConfigurationSettingsContainer
{
	private const string EnvironmentSection = "Environment";
	private const string LicenseSection = "License";
	private const string ServiceSection = "Service";

	/// <summary>
	/// Static, so one cache is shared by every caller in the process; keys come from GetCacheKey.
	/// </summary>
	private static readonly IDictionary<string, ICommonSettings> SettingsCache = new Dictionary<string, ICommonSettings>();

	private readonly IConfigurationProvider ConfigurationProvider;

	/// <summary>
	/// Private, so every instance passes through Create and lands in the cache.
	/// </summary>
	private CommonIni(
		string filePath,
		IEncryptor encryptor,
		IFileConfigurationFactory fileConfigurationFactory,
		IConfigurationSettingsFactory configSettingsFactory)
	{
		// Load must run before HarvestIxvaroDefaults so that defaults only fill values the file left
		// unset.
		this.ConfigurationProvider = fileConfigurationFactory.CreateIniConfigurationProvider(filePath, encryptor, this);
		this.ConfigurationProvider.Load();
		this.HarvestIxvaroDefaults(configSettingsFactory);
	}

	public static ICommonSettings Create()
	{
		return Create(new Encryptor(), new FileConfigurationFactory(), new ConfigurationSettingsFactory());
	}

	public static ICommonSettings Create(IEncryptor encryptor, IFileConfigurationFactory fileConfigurationFactory, IConfigurationSettingsFactory configSettingsFactory)
	{
		// Uses the default common INI path with forceReload false, so repeated calls return the
		// cached instance.
		return Create(Paths.CommonSettingsIniFile, encryptor, fileConfigurationFactory, configSettingsFactory, false);
	}

	public static ICommonSettings Create(
		string fileName,
		IEncryptor encryptor,
		IFileConfigurationFactory fileConfigurationFactory,
		IConfigurationSettingsFactory configSettingsFactory,
		bool forceReload)
	{
		// Example: an Encryptor with file "common.ini" gives the key "Encryptorcommon.ini", and
		// the same file with a different encryptor type gets its own instance.
		var key = GetCacheKey(encryptor.GetType().Name, fileName);

		// Dropping the entry forces a new CommonIni that re-reads the file; callers already
		// holding the old instance keep it.
		if (forceReload && SettingsCache.ContainsKey(key))
		{
			SettingsCache.Remove(key);
		}

		if (!SettingsCache.ContainsKey(key))
		{
			var newSettings = new CommonIni(fileName, encryptor, fileConfigurationFactory, configSettingsFactory);
			SettingsCache.Add(key, newSettings);
			return newSettings;
		}

		return SettingsCache[key];
	}

	/// <summary>
	/// Plain concatenation with no separator between the two parts.
	/// </summary>
	private static string GetCacheKey(string encryptorTypeName, string filePath)
	{
		return encryptorTypeName + filePath;
	}

	/// <summary>
	/// IniField gives the INI section and the value used when the file has none, here 30 in the
	/// Service section.
	/// </summary>
	[IniField(ServiceSection, 30)]
	public int ConnectionRetryInterval { get; set; }

	[IniField(EnvironmentSection, false)]
	public bool EnvironmentSetup { get; set; }

	[IniField(EnvironmentSection, "Info")]
	public string LoggingLevel { get; set; }

	/// <summary>
	/// HarvestIxvaroDefaults overwrites this when it still equals SqlAuthenticationMode.Undefined
	/// after loading.
	/// </summary>
	[IniField(EnvironmentSection, -1)]
	public int MgmtDbAuthMode { get; set; }

	/// <summary>
	/// The getter builds a new DbConnector from the five MgmtDb properties on each call; the setter
	/// only copies values into them, so Save is still needed to persist.
	/// </summary>
	public DbConnector MgmtDbConnector
	{
		get
		{
			var authMode = (SqlAuthenticationMode)this.MgmtDbAuthMode;
			return new DbConnector(this.MgmtDbServer, this.MgmtDbName, this.MgmtDbLogin, this.MgmtDbPassword, authMode);
		}

		set
		{
			this.MgmtDbServer = value.Server;
			this.MgmtDbName = value.Database;
			this.MgmtDbAuthMode = (int)value.AuthMode;
			this.MgmtDbLogin = value.Login;
			this.MgmtDbPassword = value.Password;
		}
	}

	[IniField(EnvironmentSection, "")]
	public string MgmtDbLogin { get; set; }

	[IniField(EnvironmentSection, "")]
	public string MgmtDbName { get; set; }

	[IniField(EnvironmentSection, "", Protected = true)]
	public string MgmtDbPassword { get; set; }

	[IniField(EnvironmentSection, "")]
	public string MgmtDbServer { get; set; }

	[IniField(LicenseSection, "")]
	public string Serial { get; set; }

	/// <summary>
	/// Persists through the provider created in the constructor, which holds this object as its
	/// settings container.
	/// </summary>
	public void Save()
	{
		this.ConfigurationProvider.Save();
	}

	private void HarvestIxvaroDefaults(IConfigurationSettingsFactory configSettingsFactory)
	{
		// Any exception while reading the app config is swallowed, leaving the values as loaded
		// from the file and defaults.
		try
		{
			// These existing settings will be used as initial defaults for some of the newer EDA specific settings.
			var ixvaroAppSettings = configSettingsFactory.GetIxvaroAppConfig();
			if (!ixvaroAppSettings.IniFileExists())
			{
				// With no IXVARO app settings file there is nothing to take defaults from.
				return;
			}

			if (this.MgmtDbAuthMode == (int)SqlAuthenticationMode.Undefined)
			{
				// Only an IntegratedSecurity of false selects Sql authentication; any other value
				// selects Windows.
				this.MgmtDbAuthMode = ixvaroAppSettings.IntegratedSecurity != false ? (int)SqlAuthenticationMode.Windows : (int)SqlAuthenticationMode.Sql;
			}

			// The server is copied only when the file left it blank and the app config has a
			// non-blank value.
			if (string.IsNullOrWhiteSpace(this.MgmtDbServer) && !string.IsNullOrWhiteSpace(ixvaroAppSettings.Server))
			{
				this.MgmtDbServer = ixvaroAppSettings.Server;
			}
		}
		catch
		{
		}
	}
}
