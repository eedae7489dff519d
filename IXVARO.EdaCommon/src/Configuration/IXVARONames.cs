namespace IXVARO.EdaCommon;

/// <summary>
/// File and folder names of the shared settings files and the IXVARO install.
/// </summary>
public static class IXVARONames
{
	public const string CommonIniSettingsFilename = "common.ini";
	public const string IxvaroCommonIniFilename = "IxvaroCommon.ini";
	public const string IxvaroAppIniFilename = "ixvaro50.ini";
	public const string IxvaroInstallDirName = "IXVARO50";
	public const string EdLoaderDirName = "EDLoader";
	public const string EdaIntegrationLibraryFilename = "Ixvaro.EdaIntegration.dll";
	public const string EdaCaseIniFilename = "EdaCase.ini";
	public const string EDLoaderCaseConfigIniFilename = "EDLoaderCaseConfig.ini";
	public const string EDLoaderFtmMdb = "ED.Loader.Ftm.mdb";
	public const string IxvaroFtmExeFilename = "IxvaroFtm.exe";
	/// <summary>The settings file in each case's home folder (read by ProjectIni).</summary>
	public const string ProjectIniFilename = "project.ini";
	/// <summary>The folder under a review case's home that holds its EDA case.</summary>
	public const string EdaCaseSubDirectory = "EDA";
	/// <summary>The list of source application names kept in a case home, one a line.</summary>
	public const string SouceAppListFilename = "SourceApps.txt";
}
