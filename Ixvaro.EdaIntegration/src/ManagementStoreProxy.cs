/*
 * Thin facade over the management side of an EDA environment, offering agent, blacklist, listing
 * and suspension operations keyed by case id. Each query wraps the model objects in this
 * assembly's info types through a deferred Select. A null environment makes queries return null,
 * commands do nothing and the client count report zero, instead of throwing.
 */
using Ixvaro.EdaIntegration.Case;
using Ixvaro.EdaIntegration.Process;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration
{
    public class ManagementStoreProxy
    {
        private readonly IEdaEnvironment EdaEnvironment;

        internal ManagementStoreProxy(IEdaEnvironment edaEnvironment)
        {
            EdaEnvironment = edaEnvironment;
        }

        public string FtmConnectionString()
        {
            // The result is null when either the environment or its shared properties is null.
            return EdaEnvironment?.SharedProperties?.IxvaroFileTypeDatabaseRaw;
        }

        public IEnumerable<AgentInfo> GetAgentInfo(string caseId)
        {
            // The ?. guards only a null environment. Wrapping runs when the result is enumerated,
            // so each enumeration creates new AgentInfo objects.
            return EdaEnvironment?.EdaAgents.GetAgentInfo(caseId).Select(ai => new AgentInfo(ai));
        }

        public IEnumerable<CaseBlacklistInfo> GetCaseBlacklistInfo(string caseId)
        {
            return EdaEnvironment?.EdaCaseBlacklists.AllBlacklistsForCase(caseId).Select(bl => new CaseBlacklistInfo(bl));
        }

        public IEnumerable<CaseListStatusInfo> GetCaseListStatusInfo(string caseId)
        {
            return EdaEnvironment?.CaseListings.GetCaseListStatusInfo(caseId).Select(clsi => new CaseListStatusInfo(clsi));
        }

        public void LiftSuspension(string caseId)
        {
            EdaEnvironment?.CaseListings.UnSuspendCase(caseId);
        }

        public int NumberOfRunningServiceClients => EdaEnvironment?.ServiceClients.GetNumberOfRunningClients() ?? 0;

        public void SuspendCase(string caseId)
        {
            EdaEnvironment?.CaseListings.SuspendCase(caseId);
        }

        public void UnBlacklistCase(string caseId)
        {
            EdaEnvironment?.EdaCaseBlacklists.UnBlacklistCase(caseId);
        }
    }
}
