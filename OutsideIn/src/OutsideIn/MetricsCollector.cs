using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace OutsideIn
{
    /// <summary>
    /// Class to collect the metrics for the complete event.
    /// </summary>
    public class MetricsCollector
    {
        /// <summary>
        /// Gets the metrics collected
        /// </summary>
        public Dictionary<string, object> Metrics { get; private set; } = new Dictionary<string, object>();

        /// <summary>
        /// Getter for additional metrics not meant to be persisted
        /// </summary>
        public Dictionary<string, object> AdditionalMetrics { get; private set; } = new Dictionary<string, object>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public MetricsCollector()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MetricsCollector(string rawData)
        {
            // Any parse or copy failure is swallowed, so this constructor never throws on bad raw
            // data.
            try
            {
                var rawdata = JsonConvert.DeserializeObject<CompleteEventRawData>(rawData);
                // If either section is null in the JSON, UpdateDictionary throws and the catch
                // leaves both dictionaries as far as they were filled; malformed or empty input
                // yields an empty collector.
                UpdateDictionary(rawdata.oimetrics, Metrics);
                UpdateDictionary(rawdata.oitsmetrics, AdditionalMetrics);
            }
            catch (Exception) { }
        }

        private void UpdateDictionary(Dictionary<string, object> srcMetrics, Dictionary<string, object> destMetrics)
        {
            // Later keys overwrite earlier ones; a null source throws, which the constructor
            // catches.
            srcMetrics.ToList().ForEach(x => destMetrics[x.Key] = x.Value);
        }

        /// <summary>
        /// Helper method to fetch metrics value.
        /// </summary>
        /// <param name="element">key</param>
        /// <param name="value">value</param>
        /// <param name="CheckAdditionalMetrics">OITS will specify true for this.  Default to false.</param>
        /// <returns>true if key is found, false if not</returns>
        public bool TryGetMetricValue(MetricKeysData.OIMetricElements element, out object value, bool CheckAdditionalMetrics = false)
        {
            if (MetricKeysData.ElementNames.TryGetValue(element, out string valstr))
            {
                // Both dictionaries are looked up by the same element name, so a metric can exist
                // separately in each.
                if (CheckAdditionalMetrics)
                    return AdditionalMetrics.TryGetValue(MetricKeysData.ElementNames[element], out value);
                else
                    return Metrics.TryGetValue(MetricKeysData.ElementNames[element], out value);
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Helper method to check if Metric has metrics value.
        /// </summary>
        /// <param name="element">key</param>
        /// <returns>true if key is found, false if not</returns>
        public bool HasMetric(MetricKeysData.OIMetricElements element)
        {
            return MetricKeysData.ElementNames.TryGetValue(element, out string valstr) &&
                Metrics.ContainsKey(MetricKeysData.ElementNames[element]);
        }

        /// <summary>
        /// Helper method to check if Metric has metrics value.
        /// </summary>
        /// <param name="keyname">key</param>
        /// <returns>true if key is found, false if not</returns>
        public bool HasMetric(string keyname)
        {
            return Metrics.ContainsKey(keyname);
        }

        /// <summary>
        /// Helper method to set metrics value.
        /// </summary>
        /// <param name="element">metric key name</param>
        /// <param name="value">metric value</param>
        /// <returns></returns>
        public MetricsCollector SetMetric(MetricKeysData.OIMetricElements element, object value)
        {
            // A null value is ignored and leaves any earlier value in place, unlike the string
            // overload, which stores null.
            if (value == null)
                return this;
            
            if (MetricKeysData.ElementNames.TryGetValue(element, out string valstr))
            {
                Metrics[MetricKeysData.ElementNames[element]] = value;
                return this;
            }
            // Only elements with an entry in ElementNames are accepted; others throw rather than
            // being silently dropped.
            throw new ArgumentException("Invalid metric key provided");
        }
        /// <summary>
        /// Helper method to set metrics value.
        /// </summary>
        /// <param name="keyname">metric key name</param>
        /// <param name="value">metric value</param>
        /// <returns></returns>
        public MetricsCollector SetMetric(string keyname, object value)
        {
            Metrics[keyname] = value;
            return this;
        }

        /// <summary>
        /// Helper method to fetch int metrics value.
        /// </summary>
        /// <param name="element">metric key name</param>
        /// <param name="value">metric value</param>
        /// <param name="CheckAdditionalMetrics">OITS will specify true for this.  Default to false.</param>
        /// <returns>true if found, false if not</returns>
        public bool TryGetMetricValue(MetricKeysData.OIMetricElements element, out int value, bool CheckAdditionalMetrics = false)
        {
            if (TryGetMetricValue(element, out object valobject, CheckAdditionalMetrics))
            {
                try
                {
                    // The unboxing cast only succeeds when the stored object is an int.
                    value = (int)valobject;
                    return true;
                }
                catch (Exception)
                {
                    // Boxed values that are not exactly int, such as the long that Json.NET
                    // produces for whole numbers, land here; an unconvertible value throws out of
                    // this method.
                    value = Convert.ToInt32(valobject);
                }
                return true;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Helper method to fetch string metrics value.
        /// </summary>
        /// <param name="element">metric key name</param>
        /// <param name="value">metric value</param>
        /// <param name="CheckAdditionalMetrics">OITS will specify true for this.  Default to false.</param>
        /// <returns>true if key is found, false if not</returns>
        public bool TryGetMetricValue(MetricKeysData.OIMetricElements element, out string value, bool CheckAdditionalMetrics = false)
        {
            if (TryGetMetricValue(element, out object valobject, CheckAdditionalMetrics))
            {
                // A key present with a null value still counts as found and returns a null string.
                value = (valobject == null) ? null : valobject.ToString();
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Helper method to update local metrics from another metrics collector.
        /// </summary>
        /// <param name="SourceCollector"></param>
        public void UpdateMetrics(MetricsCollector SourceCollector)
        {
            // Only Metrics is copied; AdditionalMetrics of the source is not merged. Existing keys
            // are overwritten by the source.
            SourceCollector.Metrics.ToList().ForEach(x => Metrics[x.Key] = x.Value);
        }

        /// <summary>
        /// Method to return complete event metrics as JSON.
        /// </summary>
        /// <returns>Serialized JSON string with metrics</returns>
        public string GetOIMetricsAsJson()
        {
            // Only Metrics is serialized, which is why AdditionalMetrics is not persisted.
            return JsonConvert.SerializeObject(Metrics);
        }
    }
}
