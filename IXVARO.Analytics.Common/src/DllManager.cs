/*
 * Loads a native library chosen by process bitness. The 64-bit or 32-bit path is split into a
 * directory and a file name, the directory is added to the native search path, and the file is
 * then loaded by name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IXVARO.Analytics.Common
{
	public class DllManager
	{
		public string DllPath32 { get; set; }
		public string DllPath64 { get; set; }

		public bool LoadLibrary(bool holdReference = true)
		{
			var path = GetDllDirectory();
			var libraryName = GetDllName();

			if (!String.IsNullOrEmpty(path))
			{
				// Adding the directory lets LoadLibrary find the file and any dependencies beside
				// it; when the path has no directory part, the name is resolved through the
				// default search order.
				SetDllDirectory(path);
			}

			var handle = LoadLibrary(libraryName);

			if (handle == IntPtr.Zero)
			{
				return false;
			}
			if (!holdReference)
			{
				FreeLibrary(handle);
			}

			return true;
		}

		private string GetDllPath()
		{
			return Environment.Is64BitProcess ? DllPath64 : DllPath32;
		}

		private string GetDllDirectory()
		{
			return Path.GetDirectoryName(GetDllPath());
		}

		private string GetDllName()
		{
			return Path.GetFileName(GetDllPath());
		}

		#region Native Methods

		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr LoadLibrary(string libraryName);

		[DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern Boolean SetDllDirectory(string searchPath);

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern Boolean FreeLibrary(IntPtr handle);

		#endregion
	}
}
