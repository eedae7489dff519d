/*
 * Reads and writes INI-style values in one file through the Win32 profile-string functions. The
 * typed readers are built on GetString, and SetBit is built on SetString.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace IXVARO.Analytics.Common
{
	public class IniHandler
	{
		/// <summary>
		/// Buffer size in characters; longer values come back truncated to fit.
		/// </summary>
		private const int MaxStringLength = 1024;

		private readonly String _path;

		#region Native methods

		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
		private static extern UInt32 GetPrivateProfileString(
			String lpAppName,
			String lpKeyName,
			String lpDefault,
			StringBuilder lpReturnedString,
			UInt32 nSize,
			String lpFileName);

		[DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
		private static extern Boolean WritePrivateProfileString(
			String lpAppName,
			String lpKeyName,
			String lpString,
			String lpFileName);

		#endregion

		[DebuggerStepThrough]
		public IniHandler(String path)
		{
			_path = path;
		}

		public String GetString(String section, String key, String defaultValue = null)
		{
			StringBuilder value = new StringBuilder(IniHandler.MaxStringLength);

			GetPrivateProfileString(section, key, defaultValue, value, (UInt32)value.Capacity, _path);

			var result = value.ToString();

			// An empty read is treated as missing, so a key that is present with an empty value
			// also yields defaultValue.
			if (!String.IsNullOrEmpty(result))
			{
				return result;
			}
			else
			{
				return defaultValue;
			}
		}

		public Int32 GetInt32(String section, String key, Int32 defaultValue = default(Int32))
		{
			// Reads with no default, so missing and empty keys both fall through to defaultValue;
			// other text goes to Int32.Parse, which throws FormatException or OverflowException.
			var value = GetString(section, key);

			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue;
			}

			return Int32.Parse(value);
		}

		public Boolean GetBit(String section, String key, Boolean defaultValue = default(Boolean))
		{
			var value = GetString(section, key);

			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue;
			}

			// Matching ignores case and surrounding whitespace, so " True " reads as true;
			// anything other than 0, 1, true or false throws.
			switch (value.Trim().ToLowerInvariant())
			{
				case "0":
				case "false":
					return false;

				case "1":
				case "true":
					return true;

				default:
					throw new FormatException("Could not read value: " + value);
			}
		}

		public Boolean SetString(String section, String key, String value)
		{
			return WritePrivateProfileString(section, key, value, _path);
		}

		public Boolean SetBit(String section, String key, Boolean value)
		{
			// Writes 1 or 0, which GetBit reads back.
			return SetString(section, key, value ? "1" : "0");
		}
	}
}
