/*
 * Copies a running agent's status record from the data layer into the contract shape at
 * construction, converting its start time to local time on the way.
 */
using System;
using EdaIntegrationContract.Process;
using IXVARO.EdaData.Management;

namespace Ixvaro.EdaIntegration.Process
{
    public class AgentInfo : IAgentInfo
    {
        internal AgentInfo(EdaAgentInfo agentInfo)
        {
            Agent = agentInfo.Agent;
            Machine = agentInfo.Machine;
            CaseUuid  = agentInfo.CaseUuid;
            Activity = agentInfo.Activity;
            // ToLocalTime treats a value of Unspecified kind as UTC and returns a Local value
            // unchanged.
            StartTime = agentInfo.StartTime.ToLocalTime();
            FileName = agentInfo.FileName;
            FileSize = agentInfo.FileSize;
            Attempts = agentInfo.Attempts;
        }

        public string Activity { get; set; }
        public string Agent { get; set; }
        public int Attempts { get; set; }
        public string CaseUuid { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string Machine { get; set; }
        public DateTime StartTime { get; set; }
    }
}
