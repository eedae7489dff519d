using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;

namespace Ixvaro.EdaIntegration.Tests
{
    /// <summary>
    /// The INI file in memory, read from a file's text: the kernel32 profile calls behind
    /// GenUtils' IniHandler don't exist here. Keys match without regard to case, as there.
    /// </summary>
    internal sealed class MemoryIni : IIniHandler, IFileConfigurationFactory
    {
        /// <summary>
        /// Keys are "section|key", for example "ocr|EnableAutoTextOutput".
        /// </summary>
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string section;

        public MemoryIni(string file = null)
        {
            foreach (var line in file == null ? new string[0] : File.ReadAllLines(file))
            {
                // Nothing is trimmed, so a key keeps any spaces around it. The value is everything
                // after the first '='. Lines before any section fall under a null section, giving
                // keys like "|name".
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (line.Contains("=")) Values[section + "|" + line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
        }

        public string Path { get; private set; }
        public string GetString(string section, string key, string defaultValue = null)
            => Values.TryGetValue(section + "|" + key, out var v) && v != "" ? v : defaultValue;
        public int GetInt32(string section, string key, int defaultValue = 0)
            => GetString(section, key) is string v ? int.Parse(v) : defaultValue;
        public bool GetBit(string section, string key, bool defaultValue = false)
            => GetString(section, key) is string v ? v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) : defaultValue;
        /// <summary>
        /// Writes "True" or "False", which GetBit reads back through its case-insensitive "true"
        /// check.
        /// </summary>
        public void SetBit(string section, string key, bool value) => SetString(section, key, value.ToString());
        public void SetString(string section, string key, string value) => Values[section + "|" + key] = value;

        /// <summary>GenUtils' own [IniField] provider, over this file instead of kernel32.</summary>
        public IConfigurationProvider CreateIniConfigurationProvider(string path, IEncryptor encryptor, IConfigurationSettingsContainer settingsContainer)
        {
            Path = path;
            // The type is looked up by its full name and built through non-public constructor
            // binding, so the lookup depends on that exact name in GenUtils.
            var provider = typeof(FileConfigurationFactory).Assembly.GetType("VELMELIA.GenUtils.Configuration.IniConfigurationProvider");
            return (IConfigurationProvider)Activator.CreateInstance(provider, BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { this, encryptor, settingsContainer }, null);
        }
    }
}
