/*
 * Turns raw template text into a typed IxvaroToRelativityOne template file and writes such files
 * back, while the inherited TemplateRepository keeps templates in the machine data store. Reading
 * strips a leading byte order mark, checks the required properties with System.Text.Json, and then
 * deserializes the text through IJsonConvert. Every failure gives null instead of an exception.
 */
using System;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using DiscoveryPortal.Common;
using DiscoveryPortal.Infrastructure.Store;
using DiscoveryPortal.Infrastructure.Util;
using DiscoveryPortal.Templates;
using DiscoveryPortal.Templates.IxvaroToRelativity;
using VELMELIA.Logging;
// ReSharper disable once CheckNamespace
namespace DiscoveryPortal.Infrastructure.Templates.IxvaroToRelativity
{
    /// <summary>
    /// Reads and writes template files for the IxvaroToRelativityOne template kind on top of the
    /// shared template store.
    /// </summary>
    internal sealed class IxvaroToRelativityOneTemplateRepository : TemplateRepository, IIxvaroToRelativityOneTemplateRepository
    {
        private readonly IJsonConvert jsonConvert;

        /// <summary>
        /// Decoding the UTF-8 preamble yields the byte order mark as a one-character string, which
        /// ReadFromText uses as its trim set.
        /// </summary>
        private readonly string bomMarker = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

        public IxvaroToRelativityOneTemplateRepository(IMachineDataStore dataStore, IJsonConvert jsonConvert)
            : base(dataStore)
        {
            this.jsonConvert = jsonConvert;
        }

        public IxvaroToRelativityOneConfigurationSettingsTemplateFile ReadFromText(string content)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(content))
                    return null;

                // TrimStart removes every leading byte order mark character, not just one.
                content = content.TrimStart(bomMarker.ToCharArray());
                using var json = JsonDocument.Parse(content);
                if (this.IsValidTemplateFile(json))
                {
                    // Deserialization parses the trimmed text a second time instead of reusing the
                    // validated document.
                    return this.jsonConvert.Deserialize<IxvaroToRelativityOneConfigurationSettingsTemplateFile>(content);
                }

                Log.Warning("Template file is valid json, but does not match field template criteria");
                return null;
            }
            catch (Exception ex)
            {
                // Invalid JSON, a non-numeric Type and deserialization errors all end up here. For
                // example, a Type written as the string "7" makes TryGetInt32 throw, so the text
                // is logged and rejected.
                Log.Warning($"Error occurred while reading template, error: {ex.ToLogMessage()}");
                return null; //content not in json format
            }
        }

        public void WriteToFile(FilePath filename, IxvaroToRelativityOneConfigurationSettingsTemplateFile template)
        {
            var stringTemplate = this.jsonConvert.Serialize<IxvaroToRelativityOneConfigurationSettingsTemplateFile>(template);
            filename.WriteAllText(stringTemplate);
        }

        /// <summary>
        /// A file must have WorkspaceId, FieldMappings and a numeric Type equal to IxvaroToRelativityConfigurationSettings;
        /// property names are matched in camel case.
        /// </summary>
        private bool IsValidTemplateFile(JsonDocument json)
        {
            // WorkspaceId and FieldMappings only need to be present; their values, even null, are
            // not inspected.
            if (!this.TryGetProp(json.RootElement, nameof(IxvaroToRelativityOneConfigurationSettingsTemplate.WorkspaceId), out _))
                return false;
            if (!this.TryGetProp(json.RootElement, nameof(IxvaroToRelativityOneConfigurationSettingsTemplate.FieldMappings), out _))
                return false;
            if (!this.TryGetProp(json.RootElement, nameof(IxvaroToRelativityOneConfigurationSettingsTemplate.Type), out var typeElement))
                return false;
            if (!typeElement.TryGetInt32(out var type))
                return false;
            // Enum.TryParse accepts any integer string, even one with no named member, so the
            // equality below does the actual type check.
            if (!Enum.TryParse<TemplateType>(type.ToString(), out var result))
                return false;

            return result.Equals(TemplateType.IxvaroToRelativityConfigurationSettings);
        }

        private bool TryGetProp(JsonElement element, string name, out JsonElement prop)
        {
            // TryGetProperty matches case-sensitively, so "WorkspaceId" becomes "workspaceId", and
            // a file that spells it in Pascal case is rejected.
            return element.TryGetProperty(name.ToLowerFirstChar(), out prop);
        }
    }
}
