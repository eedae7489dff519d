/*
 * Mutable state of one agent, exposed through IAgentProgress. Identity fields are init-only, while
 * progress fields such as ContainerProcessed, CurrentFile and Throughput have setters for repeated
 * updates. CalculateThroughput derives Throughput from InputSize and elapsed time, then formats it
 * via FormatThroughput, which can also format the stored value alone.
 */
#nullable enable
using IXVARO.EdaData;
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Activity}, PID:{Pid}")]
    public sealed class EdaAgent : IAgentProgress
    {
        public string AgentProcessDetail { get; init; } = string.Empty;

        public Activities Activity { get; init; }

        public bool Cancel { get; set; }

        public int CancelReason { get; init; }

        public string CaseUuid { get; init; }

        public long ContainerPreviouslyProcessed { get; set; }

        public long ContainerProcessed { get; set; }

        public string CurrentFile { get; set; }

        public long? CurrentFileSize { get; set; }

        public DateTime? CurrentFileStart { get; set; }

        public int DocumentCounter { get; set; }

        public long InputSize { get; set; }

        public DateTime LastUpdated { get; set; }

        public int Pid { get; init; }

        public int? RetryCount { get; set; }

        public bool Running { get; init; }

        public string ServiceUid { get; init; } = string.Empty;

        public int SessionId { get; init; }

        public double Throughput { get; set; }

        public string Uid { get; init; } = string.Empty;

        public string CalculateThroughput(TimeSpan elapsedTime)
        {
            // A zero or negative span would divide by zero or give a negative rate, so it returns
            // empty and leaves Throughput unchanged.
            if (elapsedTime.TotalHours > 0)
            {
                // Rate is InputSize per hour. For example, InputSize 7200 over 30 minutes gives
                // TotalHours 0.5 and Throughput 14400.
                Throughput = InputSize / elapsedTime.TotalHours;
                return FormatThroughput();
            }

            return string.Empty;
        }

        public string FormatThroughput()
        {
            // Zero or negative throughput yields an empty string rather than a formatted zero
            // rate.
            if (Throughput > 0)
            {
                // FileSizeFormatter handles the fs specifier, and /HR is appended as literal text.
                return string.Format(new FileSizeFormatter(), "{0:fs}/HR", Throughput);
            }

            return string.Empty;
        }
    }
}
