/*
 * Init-only display row for one agent's work: activity and agent as text, the file being handled
 * with its size, the machine, the start time and an attempt count.
 */
using IXVARO.EdaData;
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Agent, nq}")]
    public sealed class EdaAgentInfo
    {
        public string Activity { get; init; }

        public string Agent { get; init; }

        public int Attempts { get; init; }

        public string CaseUuid { get; init; }

        public string FileName { get; init; }

        public long FileSize { get; init; }

        public string Machine { get; init; }

        public DateTime StartTime { get; init; }
    }
}
