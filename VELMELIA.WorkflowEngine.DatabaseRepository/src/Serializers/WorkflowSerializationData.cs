/*
 * Envelope holding a serialization version and a list of table entries, with the version left out
 * of the JSON when it is 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class WorkflowSerializationData
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal int SerializationVersion { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal List<WorkflowItemSerializationData> TableData { get; set; } = new List<WorkflowItemSerializationData>();
    }
}
