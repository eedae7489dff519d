namespace IXVARO.EdaCommon.Configuration;

/// <summary>
/// File names of the shared settings files.
/// </summary>
public static class IXVARONames
{
	public const string CommonIniSettingsFilename = "common.ini";
	public const string IxvaroCommonIniFilename = "IxvaroCommon.ini";
	public const string IxvaroAppIniFilename = "ixvaro50.ini";
}
