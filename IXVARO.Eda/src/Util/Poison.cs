/*
 * Provides debug-only hooks that make processing crash or hang when a file's name equals a marker.
 * Conditional("DEBUG") removes the calls from builds compiled without DEBUG.
 */
using System.Diagnostics;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Util
{
    internal static class Poison
	{
		private const string Poison_Crash = @"$$$Poison{crash}";
		private const string Poison_Hang = @"$$$Poison{hang}";

		private const string Poison_Export_Crash = @"$$$PoisonExport(crash)";
		private const string Poison_Export_Hang = @"$$$PoisonExport(hang)";

		[Conditional("DEBUG")]
		public static void TestForPoison(string filename, string poisonCrash = Poison_Crash, string poisonHang = Poison_Hang) {
			// Only the file name part is compared, ignoring case, so the marker matches in any
			// folder.
			filename = FileExtensions.GetFileNameSafe(filename);
			if (string.Compare(poisonCrash, filename, true) == 0) throw new PoisonException(filename);
			if (string.Compare(poisonHang, filename, true) == 0)
				while (true) ;
		}
		
		[Conditional("DEBUG")]
		public static void TestForExportPoison(string filename) {
		}
	}
}
