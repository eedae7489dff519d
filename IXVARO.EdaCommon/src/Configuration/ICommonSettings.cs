namespace IXVARO.EdaCommon.Configuration;

using VELMELIA.GenUtils.Sql;

/// <summary>
/// The machine-wide common settings file (management database and licence serial).
/// </summary>
public interface ICommonSettings
{
	int ConnectionRetryInterval { get; set; }
	bool EnvironmentSetup { get; set; }
	string LoggingLevel { get; set; }
	int MgmtDbAuthMode { get; set; }
	DbConnector MgmtDbConnector { get; set; }
	string MgmtDbLogin { get; set; }
	string MgmtDbName { get; set; }
	string MgmtDbPassword { get; set; }
	string MgmtDbServer { get; set; }
	string Serial { get; set; }

	void Save();
}
