/*
 * Identifies a document group by ID, type and name, and Json.NET writes the type as its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IXVARO.Eda.DocumentGrouping
{
    public class DocumentGroupDescriptor
    {
        public int ID { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public DocumentGroupTypes Type { get; set; }

        public string Name { get; set; }
    }
}
