namespace IXVARO.EdaCommon.Configuration;

using VELMELIA.GenUtils.Sql;

/// <summary>
/// The project.ini of one IXVARO case: its database and case options. StoragePath is the path of
/// the file itself.
/// </summary>
public interface IProjectSettings
{
	string StoragePath { get; }
	DatabaseEngine EngineType { get; set; }
	string Server { get; set; }
	string Name { get; set; }
	string Username { get; set; }
	bool UseWindowsAuthentication { get; set; }
	bool UseLegacyOcrMode { get; set; }
	bool UpdateDeduplicationStatus { get; set; }
	string Client { get; set; }
	string Description { get; set; }
	IxvaroProcessingEngine ProcessingEngineType { get; set; }

	void SetPassword(string password);

	string GetPassword();

	void Save();
}
