/*
 * JSON-serializable status report with a state and a progress number, both settable only inside
 * this assembly.
 */
using Newtonsoft.Json;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Serializers;

namespace Production.Imaging.Common.EventArguments
{
    public class OcrProcessingEventArgs:SerializerBase
    {
        [JsonProperty]
        public OcrEventStates State { get; internal set; }

        [JsonProperty]
        public int Progress { get; internal set; }
    }
}
