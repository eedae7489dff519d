/*
 * Describes running work: one agent's current task, file and machine, and a summary of a
 * processing activity with its running count, agent names, status and remaining time.
 */
using System;
using System.Collections.Generic;

namespace EdaIntegrationContract.Process
{
    public interface IAgentInfo : IEdaIntegrationEntity
    {
        string Activity { get; set; }
        string Agent { get; set; }
        int Attempts { get; set; }
        string CaseUuid { get; set; }

        string FileName { get; set; }
        long FileSize { get; set; }
        string Machine { get; set; }
        DateTime StartTime { get; set; }
    }

    public interface IProcessInfo
    {
        string Activity { get; }
        /// <summary>
        /// RunningCount, ServiceAgentList and TimeRemaining can be set, while Activity and Status
        /// are read-only.
        /// </summary>
        int RunningCount { get; set; }
        List<string> ServiceAgentList { get; set; }
        ProcessingStatus Status { get; }
        /// <summary>
        /// Remaining time is held as text, not as a TimeSpan.
        /// </summary>
        string TimeRemaining { get; set; }
    }
}
