using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The task information a queued workflow carries to the agents: the case and the named
    /// settings of the run (such as "ProcessingSession"), written as one flat JSON object.
    /// </summary>
    public sealed class ProcessConfigInfo
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string CaseUid { get; set; }

        /// <summary>
        /// Sets (or replaces) one named setting.
        /// </summary>
        public void SetConfigValue(string name, object value)
        {
            _values[name] = value;
        }

        public string ToJSON()
        {
            var all = new Dictionary<string, object> { [nameof(CaseUid)] = CaseUid };
            foreach (var pair in _values)
                all[pair.Key] = pair.Value;
            return JsonConvert.SerializeObject(all);
        }
    }
}
