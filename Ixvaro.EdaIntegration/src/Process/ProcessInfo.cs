/*
 * Describes one processing activity and its status. The constructor fixes the status and activity
 * and starts with an empty time-remaining text and an empty agent list for callers to fill in.
 */
using System.Collections.Generic;
using EdaIntegrationContract.Process;

namespace Ixvaro.EdaIntegration.Process
{
    public class ProcessInfo : IProcessInfo
    {
        internal ProcessInfo(ProcessingStatus status, string activity)
        {
            Status = status;
            Activity = activity;
            TimeRemaining = "";
            ServiceAgentList = new List<string>();

        }
        public string Activity { get; private set; }
        public int RunningCount { get; set; }
        public List<string> ServiceAgentList { get; set; }
        public ProcessingStatus Status { get; private set; }
        public string TimeRemaining { get; set; }
    }
}
