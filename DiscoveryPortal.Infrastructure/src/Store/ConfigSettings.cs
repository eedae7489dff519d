/*
 * Updates one top-level property in the machine-wide DiscoveryPortal.json settings file: it reads
 * the whole file, changes the parsed JSON object in memory, and writes it back indented.
 */
using System;
using System.IO;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace DiscoveryPortal.Infrastructure.Store
{
    internal class ConfigSettings : IConfigSettings
    {
        public void SetKey(string key, string value)
        {
            var configFile = Paths.MachineDataDirectory.ToFile("DiscoveryPortal.json");

            var serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var config = JsonConvert.DeserializeObject(File.ReadAllText(configFile.FullPath));
            var jObject = config as JObject;
            // A null or empty value deletes the property instead of storing an empty string.
            if (string.IsNullOrEmpty(value))
            {
                ((JObject)config).Remove(key);
            }
            else
            {
                // The lookup ignores case, so setting "Theme" when the file holds "theme" updates
                // the existing property and keeps its original spelling.
                var token = jObject?.Properties().FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                if (token != null)
                {
                    // Assigning a string makes the property a JSON string, even if it held a
                    // number or an object before.
                    token.Value = value;
                }
                else
                {
                    jObject.Add(key, value);
                }
            }

            var result = JsonConvert.SerializeObject(
                config,
                Formatting.Indented,
                serializerSettings
            );
            File.WriteAllText(configFile.FullPath, result);
        }
    }
}
