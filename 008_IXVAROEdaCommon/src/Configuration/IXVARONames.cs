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
	public const string EDLoaderFtmMdb = "ED.Loader.Ftm.mdb";
	public const string IxvaroFtmExeFilename = "IxvaroFtm.exe";
}
