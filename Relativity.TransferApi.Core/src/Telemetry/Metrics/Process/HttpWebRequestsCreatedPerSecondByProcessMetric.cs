/*
 * Packages the per-process rate of HttpWebRequest creation as a telemetry metric with fixed names.
 * The process name is attached as the single ProcessName dimension. Unlike its sibling request
 * metrics, this one is not marked obsolete.
 */
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Process
{
    /// <summary>
    ///  Represents the rate that System.Net.HttpWebRequest instances are created.
    /// </summary>
    internal sealed class HttpWebRequestsCreatedPerSecondByProcessMetric : TelemetryMetric
    {
        /// <summary>
        /// The float rate is widened to double by the base constructor.
        /// </summary>
        public HttpWebRequestsCreatedPerSecondByProcessMetric(Guid correlationId, DateTime timestamp, string processName, float value)
            : base(
                "HttpWebRequests Created Per Second By Process",
                "HttpWebRequestsCreatedPerSecondByProcess",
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
