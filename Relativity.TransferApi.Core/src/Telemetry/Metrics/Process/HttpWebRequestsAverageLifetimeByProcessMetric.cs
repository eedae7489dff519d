/*
 * Packages a per-process average HttpWebRequest lifetime as an obsolete telemetry metric with
 * fixed display and metric names. The float value is widened to double by the base constructor.
 * The caller's process name is attached as the single ProcessName dimension.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.Process
{
    using System;
    using System.Collections.Generic;

    using Relativity.TransferApi.Core.Telemetry.Metrics;

    /// <summary>
    ///  Represents the average elapsed time since the System.Net.HttpWebRequest instance was created and until the response was received.
    /// </summary>
    [Obsolete("Metric no longer in use, will be removed soon.")]
    internal sealed class HttpWebRequestsAverageLifetimeByProcessMetric : TelemetryMetric
    {
        /// <summary>
        /// The dictionary is built on every call, so the ProcessName key is always passed to the
        /// base, even when processName is null.
        /// </summary>
        public HttpWebRequestsAverageLifetimeByProcessMetric(Guid correlationId, DateTime timestamp, string processName, float value)
            : base(
                "HttpWebRequests Average Lifetime By Process",
                "HttpWebRequestsAverageLifetimeByProcess",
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
