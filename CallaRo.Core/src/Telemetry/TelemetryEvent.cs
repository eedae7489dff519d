/*
 * Holds the attributes of one telemetry event in a dictionary where the first value added under a
 * key wins. The base constructor stores the job id and name before subclasses add their own
 * entries, so a subclass cannot replace those keys.
 */
namespace CallaRo.Core.Telemetry
{
    using System;
    using System.Collections.Generic;

    using CallaRo.Interfaces.Telemetry;

    internal abstract record TelemetryEvent
    {
        private readonly Dictionary<string, object> _attributes = new();

        protected TelemetryEvent(string name, Guid jobId)
        {
            Add(TelemetryConstants.DataTransferJobIdKey, jobId);
            Add(TelemetryConstants.Name, name);  //name is a semantic attribute https://opentelemetry.io/docs/concepts/key-attributes/#semantic-attributes - but for some reason its not getting set, we will set it ourselves
            // Because name is a string, both calls use the string overload, so a null or empty
            // name stores neither entry.
            Add(TelemetryConstants.EventName, name);
        }

        public IReadOnlyDictionary<string, object> Attributes => _attributes;

        /// <summary>
        /// Returns the name for this event.
        /// </summary>
        public string Name => _attributes["name"].ToString();

        public string JobId => _attributes["job.id"].ToString();


        /// <summary>
        /// A later add under an existing key is ignored rather than overwriting the value or
        /// throwing.
        /// </summary>
        protected void Add(string key, object attributeValue)
        {
            if (_attributes.ContainsKey(key))
            {
                return;
            }

            _attributes.Add(key, attributeValue);
        }

        protected void Add(string key, string attributeValue)
        {
            // Null or empty strings are dropped, which leaves the key free for a later non-empty
            // value.
            if (string.IsNullOrEmpty(attributeValue))
            {
                return;
            }

            if (_attributes.ContainsKey(key))
            {
                return;
            }

            _attributes.Add(key, attributeValue);
        }
    }
}
