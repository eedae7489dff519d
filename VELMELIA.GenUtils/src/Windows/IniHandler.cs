/*
 * Reads and writes values in one INI file through the Win32 private-profile functions from
 * kernel32. Every typed getter goes through GetString, which fills a fixed-size buffer and falls
 * back to the caller's default when the value is missing or empty. GetBit and GetInt32 then parse
 * that string. The setters go through SetString, which throws CouldNotWriteToIniException carrying
 * the Win32 error code when the write fails. Values are written as text, so SetBit stores "True"
 * or "False", which GetBit reads back by comparing upper-case text.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

using VELMELIA.GenUtils.Configuration;

namespace VELMELIA.GenUtils.Windows
{
    internal class IniHandler : IIniHandler
    {
        //for non UNICODE use CharSet.Ansi
        //If the function succeeds, the return value is the number of characters copied to the buffer,
        //not including the terminating null character.
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        //for non UNICODE use CharSet.Ansi
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFileName);

        /// <summary>
        /// Buffer capacity in characters; longer values come back truncated by the API.
        /// </summary>
        private const int MaxStringLength = 1024;

        internal IniHandler(string path)
        {
            this.Path = path;
        }

        public string Path { get; }

        public bool GetBit(string section, string key, bool defaultValue = false)
        {
            var value = this.GetString(section, key);
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            // The match ignores case and surrounding spaces, so " true " gives true, while an
            // unrecognized value like "yes" returns defaultValue.
            switch (value.Trim().ToUpperInvariant())
            {
                case "0":
                case "FALSE":
                    return false;

                case "1":
                case "TRUE":
                    return true;

                default:
                    return defaultValue;
            }
        }

        public int GetInt32(string section, string key, int defaultValue = 0)
        {
            var value = this.GetString(section, key);
            // int.Parse throws FormatException for text like "abc"; only a missing or whitespace
            // value falls back to defaultValue.
            return string.IsNullOrWhiteSpace(value) == false ? int.Parse(value) : defaultValue;
        }

        public string GetString(string section, string key, string defaultValue = default(string))
        {
            var builder = new StringBuilder(MaxStringLength);
            // The API copies defaultValue when the key is absent. The check below also maps a key
            // that exists with an empty value to defaultValue.
            GetPrivateProfileString(section, key, defaultValue, builder, (uint)builder.Capacity, this.Path);
            var result = builder.ToString();
            return string.IsNullOrEmpty(result) == false ? result : defaultValue;
        }

        public void SetBit(string section, string key, bool value) => this.SetString(section, key, value ? bool.TrueString : bool.FalseString);

        /// <summary>
        /// Passing a null value makes WritePrivateProfileString delete the key instead of writing
        /// it.
        /// </summary>
        public void SetString(string section, string key, string value) => TryWritePrivateProfileString(section, key, value, this.Path);

        private static void TryWritePrivateProfileString(string section, string key, string value, string path)
        {
            if (WritePrivateProfileString(section, key, value, path) == false)
            {
                // The last error is reliable only because the import declares SetLastError = true.
                throw new CouldNotWriteToIniException(Marshal.GetLastWin32Error());
            }
        }

        public class CouldNotWriteToIniException : Win32Exception
        {
            public CouldNotWriteToIniException(int errorNumber)
                : base(errorNumber)
            {
            }
        }
    }
}
