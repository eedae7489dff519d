/*
 * Small string helpers for file names, truncation and line splitting.
 */
using System;
using System.IO;
using System.Linq;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
	public static class StringExtensions
	{
		public static string ToSafeWindowsFileName(this string s, string replaceWith = "_")
		{
			if (s == null)
			{
				return s;
			};

			// Each invalid character becomes one replacement, so "a<>b" gives "a__b".
			return string.Join(replaceWith, s.Split(Path.GetInvalidFileNameChars()));
		}

		public static string Truncate(this string str, int length)
		{
			if (string.IsNullOrEmpty(str) || str.Length <= length)
			{
				return str;
			}

			return str.Substring(0, length);
		}

		public static string[] GetAllLines(this string str)
		{
			using (var reader = new StringReader(str))
			{
				// ToArray reads every line before the reader is disposed, since ReadAllLines is
				// lazy.
				return reader.ReadAllLines().ToArray();
			};
		}
	}
}
