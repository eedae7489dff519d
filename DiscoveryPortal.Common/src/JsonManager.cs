/*
 * Holds the single serializer configuration shared by JsonConvert and, through it, HttpUtil.
 */
using System.Text.Json;

namespace DiscoveryPortal.Common
{
    public static class JsonManager
    {
        /// <summary>
        /// Uses camelCase property names and dictionary keys, case-insensitive reads, public
        /// fields, trailing commas and indented output. System.Text.Json locks an options instance
        /// after its first use, so variants have to be copies rather than edits to this one.
        /// </summary>
        public static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            AllowTrailingCommas = true,
            WriteIndented = true,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase
        };
    }
}
