/*
 * State row for one service client. Its two XML text columns, ServiceConfig and Versions, are
 * converted to and from typed objects by the Get and Set methods. Setters serialize with a cached
 * XmlSerializer per type. Getters deserialize with the matching serializer and return a new
 * default object when the stored text is blank. The columns can also be written directly, and the
 * getters then parse that text, which throws if it is not valid XML for the type.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Uid, nq}")]
    public sealed class EdaServiceClient
    {
        public int ClientType { get; init; }

        public DateTime LastUpdated { get; init; }

        public string LoggedOnAs { get; set; }

        public int MaxAgents { get; init; }

        public bool ReloadConfiguration { get; set; }

        public bool Running { get; set; }

        public string ServiceConfig { get; set; }

        public string ServiceInfo { get; init; }

        public int ServiceState { get; set; }

        public DateTime? SuspendUntil { get; init; }

        public string Uid { get; init; }

        public string Versions { get; set; }

        public EdaServiceClientConfig GetServiceConfig()
        {
            // A null result means blank input. The fallback is a config with constructor defaults,
            // so callers get an object instead of null.
            return Deserialize<EdaServiceClientConfig>(ServiceConfig, ServiceConfigSerializer) ?? new EdaServiceClientConfig();
        }

        public EdaServiceClientVersionInfo GetServiceVersionInfo()
        {
            // Same fallback as the config getter: blank Versions yields empty version strings.
            return Deserialize<EdaServiceClientVersionInfo>(Versions, VersionInfoSerializer) ?? new EdaServiceClientVersionInfo();
        }

        public void SetServiceConfig(EdaServiceClientConfig config)
        {
            ServiceConfig = Serialize(config, ServiceConfigSerializer);
        }

        public void SetServiceVersionInfo(EdaServiceClientVersionInfo info)
        {
            Versions = Serialize(info, VersionInfoSerializer);
        }

        private static T Deserialize<T>(
            string serialized,
            XmlSerializer deserializer,
            bool checkCharacters = true)
            where T : class, new()
        {
            // Blank or whitespace text is treated as nothing stored instead of being handed to the
            // XML parser, which would throw.
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return null;
            }

            var sr = new StringReader(serialized);
            // With CheckCharacters on, characters not allowed in XML cause a read error. Both
            // callers use the default.
            using var reader = XmlReader.Create(sr, new XmlReaderSettings { CheckCharacters = checkCharacters });
            return (T)deserializer.Deserialize(reader);
        }

        private static string Serialize<T>(T obj, XmlSerializer serializer)
            where T : class, new()
        {
            // A null object stores an empty string, which the matching getter then reads back as a
            // fresh default object.
            if (obj is null)
            {
                return string.Empty;
            }

            using var textWriter = new StringWriter();
            serializer.Serialize(textWriter, obj);
            return textWriter.ToString();
        }

        // Cached so that the serializers are only constructed once
        private static readonly XmlSerializer ServiceConfigSerializer = new XmlSerializer(typeof(EdaServiceClientConfig));

        private static readonly XmlSerializer VersionInfoSerializer = new XmlSerializer(typeof(EdaServiceClientVersionInfo));
    }
}
