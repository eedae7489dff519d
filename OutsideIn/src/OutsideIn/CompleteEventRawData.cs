/*
 * Holds raw complete-event JSON: the "oi.metrics" and "oits.metrics" objects deserialize into two
 * dictionaries, which stay empty when a key is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace OutsideIn
{
    internal class CompleteEventRawData
    {
        [JsonProperty("oi.metrics")]
        public Dictionary<string, object> oimetrics { get; set; } = new Dictionary<string, object>();

        [JsonProperty("oits.metrics")]
        public Dictionary<string, object> oitsmetrics { get; set; } = new Dictionary<string, object>();
    }
}
