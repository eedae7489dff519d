/*
 * Works out engine folders: GetDllFolder picks the Bin64 or Bin subfolder beside the given path by
 * process pointer size, where 8 bytes means 64-bit.
 */
using System;
using System.IO;

namespace IxvaroOcrServer.Persistence
{
		public class FREngineConfig
	{
		public static string GetDllFolder(string abbyyEnginePath)
		{
			if (is64BitConfiguration())
			{
				return Path.Combine(Path.GetDirectoryName(abbyyEnginePath), "Bin64");
			}
			return Path.Combine(Path.GetDirectoryName(abbyyEnginePath), "Bin");
		}
		
		public static string GetDeveloperSN()
		{
			return "YOUR-DEVELOPER-SERIAL-NUMBER";
		}
		
		private static bool is64BitConfiguration()
		{
			return IntPtr.Size == 8;
		}
	}
}
