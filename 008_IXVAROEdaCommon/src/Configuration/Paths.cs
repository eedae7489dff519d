namespace IXVARO.EdaCommon.Configuration;

using System;
using System.IO;

/// <summary>
/// Where the shared settings files live.
/// </summary>
public static class Paths
{
	public static string CommonSettingsDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVARO", "EDA");

	public static string CommonSettingsIniFile => Path.Combine(CommonSettingsDir, IXVARONames.CommonIniSettingsFilename);

	public static string IxvaroCommonIniFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVARO", IXVARONames.IxvaroCommonIniFilename);

	// The IXVARO application settings file sits in the 32-bit system folder.
	public static string IxvaroAppIniFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), IXVARONames.IxvaroAppIniFilename);
}
