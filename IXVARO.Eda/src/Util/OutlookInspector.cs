/*
 * Finds where Outlook is installed and whether it is a 32-bit or 64-bit build, then answers
 * bitness questions for process types and can shut Outlook down. Detection runs once, on first
 * access to any static property, and the result is cached for the life of the process. The
 * executable is located through two registry keys, checking the 64-bit registry view first and
 * then the 32-bit view. When the file exists, its PE header gives the bitness. Otherwise the
 * Office ClickToRun and per-version Outlook registry keys are read instead.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.EdaData;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace IXVARO.Eda.Util
{
	public class OutlookInfo
	{
		public string FilePath { get; set; }
		public string Version { get; set; }
		public OutlookBitness Bitness { get; set; }
	}

	public static class OutlookInspector
	{
		/// <summary>
		/// The Lazy wrapper runs DetectOutlook only once, so registry or file changes after the
		/// first read are not seen.
		/// </summary>
		private static readonly Lazy<OutlookInfo> LazyDetector = new Lazy<OutlookInfo>(DetectOutlook);

		public static string FilePath => LazyDetector.Value.FilePath;
		public static string Version => LazyDetector.Value.Version;
		public static OutlookBitness Bitness => LazyDetector.Value.Bitness;
		public static bool IsOutlookInstalled => Bitness != OutlookBitness.NotInstalled;
		public static bool Is32Bit => Bitness == OutlookBitness.ThirtyTwoBit;
		public static bool Is64Bit => Bitness == OutlookBitness.SixtyFourBit;

		/// <summary>
		/// Snake processes expect 32-bit Outlook and every other process type expects 64-bit, so
		/// NotInstalled always counts as a mismatch.
		/// </summary>
		public static bool IsBitnessMismatch(ProcessType processType)
		{
			OutlookBitness expectedBitness = processType == ProcessType.Snake ? OutlookBitness.ThirtyTwoBit : OutlookBitness.SixtyFourBit;

			return Bitness != expectedBitness;
		}

		/// <summary>
		/// DetectOutlookFromExeFile reports NotInstalled only when no executable file is found,
		/// because GetFileBitness returns a bitness for any non-empty path. The registry fallback
		/// therefore runs only in that case.
		/// </summary>
		public static OutlookInfo DetectOutlook()
		{
			OutlookInfo outlookInfo = DetectOutlookFromExeFile();
			if (outlookInfo.Bitness != OutlookBitness.NotInstalled)
				return outlookInfo;
			return DetectOutlookFromRegistry();
		}

		private static OutlookInfo DetectOutlookFromExeFile()
		{
			OutlookInfo outlookInfo = new OutlookInfo
			{
				FilePath = string.Empty,
				Version = string.Empty,
				Bitness = OutlookBitness.NotInstalled
			};
			var exeFilePath = GetOutlookExePath();
			if (!File.Exists(exeFilePath))
				return outlookInfo;
			outlookInfo.FilePath = exeFilePath;
			FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(exeFilePath);
			outlookInfo.Version = fileVersionInfo.FileVersion;
			outlookInfo.Bitness = GetFileBitness(exeFilePath);
			return outlookInfo;
		}

		private static OutlookInfo DetectOutlookFromRegistry()
		{
			OutlookInfo outlookInfo = new OutlookInfo {
				FilePath = GetOutlookExePath(),
				Version = string.Empty,
				Bitness = OutlookBitness.NotInstalled
			};
			// For each view, ClickToRun's Platform value decides the bitness and returns at once.
			// The version read here stays in outlookInfo for the later steps and for the next
			// view.
			foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 } )
			{
				using (RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
				{
					using (RegistryKey clickToRunConfigKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration"))
					{
						if (clickToRunConfigKey != null) {
							outlookInfo.Version = clickToRunConfigKey.GetValue("VersionToReport") as string;
							string clickToRunPlatform = (clickToRunConfigKey.GetValue("Platform") as string);
							if (clickToRunPlatform == "x86")
							{
								outlookInfo.Bitness = OutlookBitness.ThirtyTwoBit;
								return outlookInfo;
							}
							if (clickToRunPlatform == "x64")
							{
								outlookInfo.Bitness = OutlookBitness.SixtyFourBit;
								return outlookInfo;
							}
						}
					}
					// The flag is true while the version is still missing or does not parse as a
					// Version, and only then is the service key's VersionToReport tried.
					bool isVersionFound = string.IsNullOrEmpty(outlookInfo.Version) || !System.Version.TryParse(outlookInfo.Version, out var _);
					if (isVersionFound)
					{
						using (RegistryKey clickToRunServiceKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\C2RSvcMgr"))
						{
							if (clickToRunServiceKey != null)
							{
								outlookInfo.Version = clickToRunServiceKey.GetValue("VersionToReport") as string;
							}
						}
					}
					isVersionFound = string.IsNullOrEmpty(outlookInfo.Version) || !System.Version.TryParse(outlookInfo.Version, out var _);
					// Only Office subkeys named like a version, such as 16.0, that contain an
					// Outlook key are checked. The subkey name replaces the version only when none
					// usable was found, and the first x86 or x64 Bitness value wins.
					using (RegistryKey officeKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office")) {
						if (officeKey != null) {
							foreach (string subKeyName in officeKey.GetSubKeyNames()) {
								if (System.Version.TryParse(subKeyName, out var _)) {
									using (RegistryKey outlookKey = officeKey.OpenSubKey($@"{subKeyName}\Outlook")) {
										if (outlookKey != null) {
											if (isVersionFound)
												outlookInfo.Version = subKeyName;
											string outlookBitnessValue = (outlookKey.GetValue("Bitness") as string);
											if (outlookBitnessValue == "x86") {
												outlookInfo.Bitness = OutlookBitness.ThirtyTwoBit;
												return outlookInfo;
											}
											if (outlookBitnessValue == "x64") {
												outlookInfo.Bitness = OutlookBitness.SixtyFourBit;
												return outlookInfo;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Reaching this point means no key gave a bitness, so Outlook is reported as
			// NotInstalled, with FilePath still set to whatever GetOutlookExePath returned.
			return outlookInfo;
		}

		/// <summary>
		/// Each view tries the mail client's open command first, then App Paths, and returns the
		/// first path that exists as a file. If none exists, an empty string comes back with a
		/// warning.
		/// </summary>
		private static string GetOutlookExePath()
		{
			var filePath = string.Empty;
			foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
			{
				using (RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
				{
					using (var commandkey = localMachine.OpenSubKey(@"SOFTWARE\Clients\Mail\Microsoft Outlook\shell\open\command"))
					{
						if (commandkey != null)
						{
							var commandline = commandkey.GetValue(null) as string;
							if (!string.IsNullOrEmpty(commandline)) {
								filePath = GetFilePath(commandline);
								if (File.Exists(filePath))
									return filePath;
							}
						}
					}

					// App Paths keeps a folder in its Path value, which is joined with
					// OUTLOOK.EXE. When Path is empty, the key's default value is used as the full
					// path.
					using (RegistryKey appPathKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE"))
					{
						if (appPathKey != null)
						{
							var path = appPathKey.GetValue("Path") as string;
							if (!string.IsNullOrEmpty(path))
								filePath = Path.Combine(path, "OUTLOOK.EXE");
							else
								filePath = appPathKey.GetValue(null) as string;
							if (File.Exists(filePath))
								return filePath;
						}
					}
				}
			}
			Log.Warning("Outlook executable path not found in registry.");
			return string.Empty;
		}

		private static OutlookBitness GetFileBitness(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				return OutlookBitness.NotInstalled;
			try
			{
				using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				using (BinaryReader binaryReader = new BinaryReader(fileStream))
				{
					// Offset 0x3C holds the PE header's position, and the two-byte machine field
					// right after the signature is mapped to 32-bit or 64-bit.
					fileStream.Seek(0x3C, SeekOrigin.Begin);
					uint peHeaderOffset = binaryReader.ReadUInt32();
					fileStream.Seek(peHeaderOffset, SeekOrigin.Begin);
					uint peHeaderSignature = binaryReader.ReadUInt32();
					if (peHeaderSignature == 0x00004550) //Is PEFILE
					{
						ushort machineType = binaryReader.ReadUInt16();
						if (machineType == 0x014C)
							return OutlookBitness.ThirtyTwoBit;
						if (machineType == 0x8664)
							return OutlookBitness.SixtyFourBit;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning($"Failed to determine bitness using PE header from {filePath}. Falling back to path-based detection. Error: {ex.ToLogMessage()}");
			}
			//If the above call to determine if the file has two headers indiating its bitness fails the next call must be made. Otherwise we don't know our process Bitness.
			//The best way to do this without reading the file a second time to check the bitness of it's file headers is to check it's path.
			if (filePath.Contains("Program Files (x86)", StringComparison.OrdinalIgnoreCase))
				return OutlookBitness.ThirtyTwoBit;
			// Reached after a read error, a missing signature or an unknown machine type. Any path
			// outside Program Files (x86) is taken to be 64-bit.
			return OutlookBitness.SixtyFourBit;
		}

		/// <summary>
		/// A quoted command yields the text inside the first pair of quotes, so "C:\a
		/// b\OUTLOOK.EXE" /c gives C:\a b\OUTLOOK.EXE. An unquoted command is returned whole,
		/// arguments included.
		/// </summary>
		private static string GetFilePath(string commandLine)
		{
			if (string.IsNullOrWhiteSpace(commandLine))
				return string.Empty;
			commandLine = commandLine.Trim();
			if (commandLine.StartsWith("\"")) {
				int end = commandLine.IndexOf('"', 1);
				if (end > 1) {
					return commandLine.Substring(1, end - 1);
				}
			}
			return commandLine;
		}

		public static void CloseOutlook()
		{
			// The process name is the detected executable's name without extension, falling back
			// to OUTLOOK when no path was found. Reading FilePath triggers detection if it has not
			// run yet.
			Process[] outlook = Process.GetProcessesByName(string.IsNullOrWhiteSpace(FilePath) ? "OUTLOOK" : Path.GetFileNameWithoutExtension(FilePath));
			foreach (Process item in outlook)
			{
				using (item)
				{
					try
					{
						if (item.HasExited)
							continue;
						item.CloseMainWindow();
						// Each process is first asked to close its main window and gets five
						// seconds to exit before being killed. Errors are logged per process so
						// the loop goes on to the rest.
						if (!item.WaitForExit(5000))
						{
							item.Kill();
						}
					}
					catch (Exception ex)
					{
						Log.Error($"Failed to close Outlook process Id {item.Id}. Error: {ex.ToLogMessage()}");
					}
				}
			}
		}
	}
}
