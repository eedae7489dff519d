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

	/// <summary>
	/// The scratch folder for files opened on the fly (extracted for viewing), under EdaTempDir.
	/// </summary>
	public static string EdaOtfCacheTempDir => Path.Combine(EdaTempDir, "OtfCache");

	/// <summary>
	/// The OCR engines' scratch folder, under EdaTempDir.
	/// </summary>
	public static string EdaOcrTempDir => Path.Combine(EdaTempDir, "Ocr");

	/// <summary>
	/// The export processes' scratch folder, under EdaTempDir.
	/// </summary>
	public static string EdaExportTempDir => Path.Combine(EdaTempDir, "Export");

	/// <summary>
	/// The folder the program's assemblies run from (the engine's data folders such as DtConfig sit there).
	/// </summary>
	public static string AssemblyPath => Path.GetDirectoryName(typeof(Paths).Assembly.Location);

	/// <summary>
	/// The home folder new environments get until one is set.
	/// </summary>
	public static string EdaDefaultHomeDir => Path.Combine(CommonSettingsDir, "Home");

	private static string commonSettingsDir;
	private static string commonSettingsIniFile;

	/// <summary>
	/// Settable so an integration caller can point the settings at its own folder.
	/// </summary>
	public static string CommonSettingsDir
	{
		get => commonSettingsDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVARO", "EDA");
		set => commonSettingsDir = value;
	}

	public static string CommonSettingsIniFile
	{
		get => commonSettingsIniFile ?? Path.Combine(CommonSettingsDir, IXVARONames.CommonIniSettingsFilename);
		set => commonSettingsIniFile = value;
	}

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

	/// <summary>
	/// The integration library for 32- and 64-bit callers, beside the running program.
	/// </summary>
	public static string EdaIntegration32LibraryFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86", IXVARONames.EdaIntegrationLibraryFilename);

	public static string EdaIntegration64LibraryFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64", IXVARONames.EdaIntegrationLibraryFilename);

	public static string EdLoaderDir => Path.Combine(IxvaroInstallationDir, IXVARONames.EdLoaderDirName);

	public static string IxvaroFtmExeFile => Path.Combine(IxvaroInstallationDir, IXVARONames.IxvaroFtmExeFilename);
}
