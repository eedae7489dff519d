using VELMELIA.WorkflowEngine.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    /// <summary>
    /// One table row in the serialization envelope: the target table, the delimited row data, and
    /// what to do with the row.
    /// </summary>
    internal sealed class WorkflowItemSerializationData
    {
        /// <summary>
        /// With DefaultValueHandling.Ignore, an empty string or AddOrUpdate is left out of the
        /// JSON and comes back as the default value when read.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string Data { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal string TableName { get; set; }

        [DefaultValue(SerializationEntryOption.AddOrUpdate)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        internal SerializationEntryOption ActionType { get; set; } = SerializationEntryOption.AddOrUpdate;

        /// <summary>
        /// A row is valid only when both the table name and the data contain something other than
        /// whitespace.
        /// </summary>
        internal bool Validate()
        {
            return !string.IsNullOrWhiteSpace(TableName) && !string.IsNullOrWhiteSpace(Data);
        }
    }
}
