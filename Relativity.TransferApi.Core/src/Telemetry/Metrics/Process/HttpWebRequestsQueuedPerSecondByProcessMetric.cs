/*
 * Packages the per-process rate at which HttpWebRequest instances are queued as an obsolete
 * telemetry metric with fixed names. The process name is attached as the single ProcessName
 * dimension.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.Process
{
    using System;
    using System.Collections.Generic;

    using Relativity.TransferApi.Core.Telemetry.Metrics;

    /// <summary>
    ///  Represents the rate that System.Net.HttpWebRequest instances are added to the queue.
    /// </summary>
    [Obsolete("Metric no longer in use, will be removed soon.")]
    internal sealed class HttpWebRequestsQueuedPerSecondByProcessMetric : TelemetryMetric
    {
        /// <summary>
        /// The dimension dictionary always carries ProcessName, even for a null process name, and
        /// the float value becomes a double.
        /// </summary>
        public HttpWebRequestsQueuedPerSecondByProcessMetric(Guid correlationId, DateTime timestamp, string processName, float value)
            : base(
                "HttpWebRequests Queued Per Second By Process",
                "HttpWebRequestsQueuedPerSecondByProcess",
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
