using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace OutsideIn
{
    /// <summary>
    /// Counters one link gathers while it runs an export (bytes read and written, files made,
    /// partial reads), an optional SHA-256 of the output blocks, and custom metrics the engine logs.
    /// UpdateMetrics copies them into the MetricsCollector.
    /// </summary>
    internal class OILinkMetricsData
    {
        private readonly MetricsCollector _Collector;
        /// <summary>
        /// Null unless a hash was asked for. UpdateHashBlock and SetOutputHash then do nothing.
        /// </summary>
        private SHA256 _Hash;
        private string _OutputHash;
        private readonly List<string> _CustomMetrics = new List<string>();

        /// <summary>
        /// The counters are set from outside, and this class only copies them out in UpdateMetrics.
        /// </summary>
        public long InputBytesRead { get; set; }

        public long OutputBytesWritten { get; set; }

        public int NumFilesCreated { get; set; }

        public int NumZeroByteFilesCreated { get; set; }

        public int NumPartialReads { get; set; }

        public OILinkMetricsData(MetricsCollector collector, bool generateHash)
        {
            _Collector = collector;
            if (generateHash)
            {
                _Hash = SHA256.Create();
            }
        }

        /// <summary>
        /// Only the first count bytes of data are hashed. Blocks must arrive in output order,
        /// because the digest depends on order.
        /// </summary>
        public void UpdateHashBlock(byte[] data, int count)
        {
            _Hash?.TransformBlock(data, 0, count, null, 0);
        }

        public void SetOutputHash()
        {
            if (_Hash == null)
                return;
            // The empty final block closes the digest so that Hash can be read.
            _Hash.TransformFinalBlock(new byte[0], 0, 0);
            // Lowercase hex with no dashes, 64 characters long. For example, the bytes AB 01
            // become "ab01".
            _OutputHash = BitConverter.ToString(_Hash.Hash).Replace("-", "").ToLowerInvariant();
            _Hash.Dispose();
            // A new instance, so the next output's hash starts from an empty state.
            _Hash = SHA256.Create();
        }

        public void AddCustomMetric(string message)
        {
            _CustomMetrics.Add(message);
        }

        public void UpdateMetrics()
        {
            // Without a collector, the counters are kept but never reported.
            if (_Collector == null)
                return;
            // OutputHash is null here unless SetOutputHash ran with hashing on.
            _Collector.SetMetric(MetricKeysData.OIMetricElements.InputBytesRead, InputBytesRead)
                .SetMetric(MetricKeysData.OIMetricElements.OutputBytesWritten, OutputBytesWritten)
                .SetMetric(MetricKeysData.OIMetricElements.NumFilesCreated, NumFilesCreated)
                .SetMetric(MetricKeysData.OIMetricElements.NumZeroByteFilesCreated, NumZeroByteFilesCreated)
                .SetMetric(MetricKeysData.OIMetricElements.NumPartialReads, NumPartialReads)
                .SetMetric(MetricKeysData.OIMetricElements.OutputHash, _OutputHash);
            if (_CustomMetrics.Count > 0)
            {
                // A copy, so messages added later do not change what the collector holds. With no
                // messages, this metric is not set at all.
                _Collector.SetMetric(MetricKeysData.OIMetricElements.CustomMetrics, new List<string>(_CustomMetrics));
            }
        }
    }
}
