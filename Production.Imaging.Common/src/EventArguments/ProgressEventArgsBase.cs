/*
 * Shared page and total counters for progress reports, serialized through SerializerBase; Page is
 * settable within the assembly, Total only by subclasses.
 */
using Newtonsoft.Json;
using Production.Imaging.Common.Serializers;

namespace Production.Imaging.Common.EventArguments
{
    public  abstract class ProgressEventArgsBase : SerializerBase
    {
        [JsonProperty]
        public int Page { get; internal set; }

        [JsonProperty]
        public int Total { get; protected set; }

        protected ProgressEventArgsBase(int page,int total)
        {
            Page = page;
            Total = total;
        }
    }
}
