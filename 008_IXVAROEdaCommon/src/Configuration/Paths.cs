namespace IXVARO.EdaCommon;

using System;
using System.IO;
using IXVARO.EdaCommon.Configuration;

/// <summary>
/// Where the shared settings files and the IXVARO programs live.
/// </summary>
public static class Paths
{
	/// <summary>
	/// The engine's scratch folder under the user's temp folder.
	/// </summary>
	public static string EdaTempDir => Path.Combine(Path.GetTempPath(), "EdaTemp");

	public static string CommonSettingsDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVARO", "EDA");

	public static string CommonSettingsIniFile => Path.Combine(CommonSettingsDir, IXVARONames.CommonIniSettingsFilename);

	public static string IxvaroCommonIniFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVARO", IXVARONames.IxvaroCommonIniFilename);

	// The IXVARO application settings file sits in the 32-bit system folder.
	public static string IxvaroAppIniFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), IXVARONames.IxvaroAppIniFilename);

	/// <summary>
	/// The install folder named by [Path] Install of the system settings file, else the default
	/// IXVARO50 folder under the 32-bit Program Files.
	/// </summary>
	public static string IxvaroInstallationDir
	{
		get
		{
			var install = ConfigurationSettingsFactory.Instance.GetIxvaroSystemConfig().Install;
			return string.IsNullOrWhiteSpace(install)
				? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), IXVARONames.IxvaroInstallDirName)
				: install;
		}
	}

	public static string EdLoaderDir => Path.Combine(IxvaroInstallationDir, IXVARONames.EdLoaderDirName);

	public static string IxvaroFtmExeFile => Path.Combine(IxvaroInstallationDir, IXVARONames.IxvaroFtmExeFilename);
}
