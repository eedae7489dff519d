/*
 * Converts Windows paths to and from their extended-length forms: \\?\ for local paths and
 * \\?\UNC\ for shares. It also tests for that prefix and for a length of 260 or more.
 */
using System;

namespace IxvaroOcrServer.Extentions
{
	public static class ExtendedFileExtensions
	{
		private const string LongPathPfx = @"\\?\";
		private const string LongUncPathPfx = @"\\?\UNC\";

		public static string AddLongPath(this string s)
		{
			if (s == null) return s;

			// Stripping first means an already prefixed path never gets a second prefix.
			string r = RemoveLongPath(s);

			if (r.StartsWith(@"\\"))
			{
				// unc path
				r = r.Substring(2);
				return LongUncPathPfx + r;
			}
			else
			{
				return LongPathPfx + r;
			}
		}

		public static string RemoveLongPath(this string s)
		{
			if (s == null) return s;
			// The UNC prefix is tested first because it also begins with \\?\; in the other order
			// the result would keep a stray UNC\.
			if (s.StartsWith(LongUncPathPfx))
			{
				return @"\\" + s.Substring(LongUncPathPfx.Length);
			}
			else if (s.StartsWith(LongPathPfx))
			{
				return s.Substring(LongPathPfx.Length);
			}
			else
			{
				return s;
			}
		}

		public static bool HasLongPathPrefix(this string s)
		{
			if(s == null) return false;
			return s.StartsWith(LongPathPfx);
		}


		public static bool IsLongPath(this string s)
		{
			if (s == null) return false;
			return s.Length >= 260; // max unicode path len is 260 characters
		}
	}
}
