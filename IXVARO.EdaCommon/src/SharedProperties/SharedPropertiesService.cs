/*
 * Finds the management database connector from the IXVARO common INI file, then reads the
 * encrypted file-type connection string from EdaSharedProperties and decrypts it with Encryptor.
 * Each step throws with a hint to run the configuration utility when the INI file or the stored
 * value is missing.
 */
namespace IXVARO.EdaCommon.SharedProperties;

using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon.Configuration;
using IXVARO.EdaCommon.Encryption;
using System;
using System.IO;

public class SharedPropertiesService : ISharedPropertiesService
{

	/// <summary>
	/// The same Encryptor reads the INI settings and decrypts the database value.
	/// </summary>
	private Encryptor encryptor = new Encryptor();

	public string GetFileTypeManagementConnectionString()
	{
		// Reads the encrypted value stored under 'IxvaroFileTypeDatabase'; a null, empty or
		// whitespace result is treated as not configured and throws.
		string sharedPropertiesAes = QueryStart.WithDatabase(this.GetIxvaroManagementDbConnector())
							  .ReturnsScalar<string>()
							  .WithText(@"SELECT [Value] FROM [dbo].[EdaSharedProperties] WHERE [Name] = 'IxvaroFileTypeDatabase'").Execute();

		if (string.IsNullOrWhiteSpace(sharedPropertiesAes))
		{
			throw new Exception("Could not find FileTypeManagement connection string. Run the IXVARO Configuration Utility.");
		}

		// Encryptor dispatches on the prefix token, so a value without the IXVARO or EDA token
		// throws NotImplementedException.
		string connectionString = this.encryptor.Decrypt(sharedPropertiesAes);
		return connectionString;
	}

	public DbConnector GetIxvaroManagementDbConnector()
	{
		// Checked first so a missing file gives a FileNotFoundException before any settings are
		// read.
		if (!File.Exists(Paths.IxvaroCommonIniFile))
		{
			throw new FileNotFoundException("Could not find IXVARO common settings ini file. Run the IXVARO Configuration Utility.");
		}

		var settingsFactory = new ConfigurationSettingsFactory();
		var commonConfig = settingsFactory.GetCommonConfig(Paths.IxvaroCommonIniFile, this.encryptor, false);
		return commonConfig.MgmtDbConnector;
	}
}
