using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using Xunit;

namespace GenUtils.Tests
{
    public class SettingsTests
    {
        public sealed class JsonSettings : SettingsContainerBase
        {
            public JsonSettings(IConfigurationStorage storage) : base(new JsonConfigurationSettingsProvider(storage)) { }

            private JsonSettings() { }

            /// <summary>
            /// Populate makes Newtonsoft assign "localhost" when the key is absent while reading,
            /// so a missing file still yields the default server.
            /// </summary>
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
            [DefaultValue("localhost")]
            public string Server { get; set; }

            /// <summary>
            /// The converter turns the password into AES ciphertext in the file and back on load,
            /// which is why the plain text must not appear in the file.
            /// </summary>
            [JsonConverter(typeof(EncryptionJsonConverter<AesEncryptor>))]
            public string Password { get; set; }
        }

        [Fact]
        public void JsonSettingsRoundTripThroughTheFileWithTheSecretEncrypted()
        {
            // The random folder does not exist yet, so the test also depends on Save creating it.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
            var settings = new JsonSettings(new FileConfigurationStorage(file)) { Server = "db01", Password = "s3cret" };
            settings.Save();

            var text = File.ReadAllText(file);
            Assert.Contains("db01", text);
            Assert.DoesNotContain("s3cret", text);

            // A new provider over the same path reads the file itself, so nothing held by the
            // saving instance can satisfy these asserts.
            var loaded = new JsonConfigurationSettingsProvider(file).GetConfigurationSettings<JsonSettings>();
            Assert.Equal("db01", loaded.Server);
            Assert.Equal("s3cret", loaded.Password);

            // A loaded container saves back through the provider that read it.
            loaded.Server = "db02";
            loaded.Save();
            Assert.Equal("db02", new JsonConfigurationSettingsProvider(file).GetConfigurationSettings<JsonSettings>().Server);

            // Missing file: every property gets its default.
            var fresh = new JsonConfigurationSettingsProvider(file + ".missing").GetConfigurationSettings<JsonSettings>();
            Assert.Equal("localhost", fresh.Server);
            // Password has no DefaultValue attribute, so it stays null.
            Assert.Null(fresh.Password);
        }

        /// <summary>
        /// Each attribute gives a section and a default; a third argument replaces the key name,
        /// and Protected values pass through the encryptor.
        /// </summary>
        private sealed class IniSettings : IConfigurationSettingsContainer
        {
            [IniField("Service", 30)]
            public int RetryInterval { get; set; }

            [IniField("Environment", false)]
            public bool Ready { get; set; }

            /// <summary>
            /// Stored under LOG_Level, not under the property name.
            /// </summary>
            [IniField("Environment", "Info", "LOG_Level")]
            public string LoggingLevel { get; set; }

            [IniField("Environment", "", Protected = true)]
            public string Password { get; set; }

            /// <summary>
            /// Private and get-only: the assert after Save checks that nothing is written under
            /// Path/Install.
            /// </summary>
            [IniField("Path", "")]
            private string Install => "computed";

            /// <summary>
            /// Does nothing; the provider writes through the IIniHandler.
            /// </summary>
            public void Save() { }
        }

        /// <summary>In-memory stand-in for the kernel32 profile calls, same read rules as IniHandler.</summary>
        private sealed class MemoryIni : IIniHandler
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            public string Path => "memory.ini";

            public bool GetBit(string section, string key, bool defaultValue = false)
            {
                var v = GetString(section, key);
                if (string.IsNullOrWhiteSpace(v)) return defaultValue;
                // Only 1, 0, TRUE and FALSE in any case count; any other text gives the default
                // instead of throwing.
                switch (v.Trim().ToUpperInvariant()) { case "1": case "TRUE": return true; case "0": case "FALSE": return false; default: return defaultValue; }
            }

            public int GetInt32(string section, string key, int defaultValue = 0)
            {
                var v = GetString(section, key);
                // int.Parse throws on text such as "abc"; the last assert expects Load to report
                // that as IniSerializationException.
                return string.IsNullOrWhiteSpace(v) ? defaultValue : int.Parse(v);
            }

            public string GetString(string section, string key, string defaultValue = null)
                => Values.TryGetValue(section + "/" + key, out var v) && v != "" ? v : defaultValue;

            /// <summary>
            /// "True"/"False" are read back by GetBit after upper-casing.
            /// </summary>
            public void SetBit(string section, string key, bool value) => SetString(section, key, value ? "True" : "False");

            public void SetString(string section, string key, string value) => Values[section + "/" + key] = value;
        }

        /// <summary>
        /// Decrypt drops the first 4 characters, the length of "enc:": "pw" is stored as "enc:pw"
        /// and read back as "pw".
        /// </summary>
        private sealed class ReverseEncryptor : IEncryptor
        {
            public string Encrypt(string t) => "enc:" + t;
            public string Decrypt(string t) => t.Substring(4);
        }

        [Fact]
        public void IniFieldsLoadDefaultsAndSaveUnderTheirKeysWithProtectedValuesEncrypted()
        {
            var ini = new MemoryIni();
            var settings = new IniSettings();
            var provider = new IniConfigurationProvider(ini, new ReverseEncryptor(), settings);

            // The store is empty, so every property takes its attribute default.
            provider.Load();
            Assert.Equal(30, settings.RetryInterval);
            Assert.False(settings.Ready);
            Assert.Equal("Info", settings.LoggingLevel);

            settings.RetryInterval = 5;
            settings.Ready = true;
            settings.LoggingLevel = "Debug";
            settings.Password = "pw";
            provider.Save();

            Assert.Equal("5", ini.Values["Service/RetryInterval"]);
            Assert.Equal("True", ini.Values["Environment/Ready"]);
            Assert.Equal("Debug", ini.Values["Environment/LOG_Level"]);
            Assert.Equal("enc:pw", ini.Values["Environment/Password"]);
            Assert.False(ini.Values.ContainsKey("Path/Install"));

            var reloaded = new IniSettings();
            new IniConfigurationProvider(ini, new ReverseEncryptor(), reloaded).Load();
            Assert.Equal(5, reloaded.RetryInterval);
            Assert.True(reloaded.Ready);
            Assert.Equal("Debug", reloaded.LoggingLevel);
            Assert.Equal("pw", reloaded.Password);

            ini.Values["Service/RetryInterval"] = "abc";
            // The int field is parsed even when no encryptor is given.
            Assert.Throws<IniSerializationException>(() => new IniConfigurationProvider(ini, null, new IniSettings()).Load());
        }

        [Fact]
        public void AesEncryptorRoundTripsAndUsesAFreshIvEachTime()
        {
            var aes = new AesEncryptor();
            var a = aes.Encrypt("pässword");
            // A fresh IV per call makes two encryptions of the same text differ.
            Assert.NotEqual(a, aes.Encrypt("pässword"));
            Assert.Equal("pässword", aes.Decrypt(a));
            // Empty input gives empty output, and decrypting null gives an empty string.
            Assert.Equal(string.Empty, aes.Encrypt(""));
            Assert.Equal(string.Empty, aes.Decrypt(null));
        }
    }
}
