/*
 * Packages a per-process average HttpWebRequest queue time as an obsolete telemetry metric with
 * fixed names. The float value is widened to double. The process name is attached as the single
 * ProcessName dimension.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.Process
{
    using System;
    using System.Collections.Generic;

    using Relativity.TransferApi.Core.Telemetry.Metrics;

    /// <summary>
    ///  Represents the average elapsed time between an System.Net.HttpWebRequest is created and when it is sent.
    /// </summary>
    [Obsolete("Metric no longer in use, will be removed soon.")]
    internal sealed class HttpWebRequestsAverageQueueTimeByProcessMetric : TelemetryMetric
    {
        /// <summary>
        /// The ProcessName entry is always built and passed on, whatever processName holds,
        /// including null.
        /// </summary>
        public HttpWebRequestsAverageQueueTimeByProcessMetric(Guid correlationId, DateTime timestamp, string processName, float value)
            : base(
                "HttpWebRequests Average Queue Time By Process",
                "HttpWebRequestsAverageQueueTimeByProcess",
                value,
                correlationId,
                timestamp,
                new
                Dictionary<string, object>
                {
                    {
                        "ProcessName", processName
                    }
                })
        {
        }
    }
}
