/*
 * Hands every agent query and command straight to the agent repository given at construction, with
 * no caching, checks or changes to arguments or results, so the repository decides what each call
 * actually returns or changes. The only state is that repository reference, shared by all members
 * and fixed for the object's lifetime. StopAgent is the one member that does not call the
 * repository directly: it routes through StopAgents, so stopping one agent and stopping many take
 * the same repository path.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;

namespace IXVARO.Eda.Models.Management
{
    internal sealed class EdaAgentModel : IEdaAgentModel
    {
        /// <summary>
        /// Set once in the constructor and used by every member; all results and side effects come
        /// from this repository.
        /// </summary>
        private readonly IEdaAgentRepository EdaAgentRepo;

        /// <summary>
        /// The repository is stored as given; the constructor is internal, so instances come from
        /// inside this assembly.
        /// </summary>
        internal EdaAgentModel(IEdaAgentRepository edaAgentRepository)
        {
            EdaAgentRepo = edaAgentRepository;
        }

        public Boolean AnyAgentsRunning()
        {
            return EdaAgentRepo.AnyAgentsRunning();
        }

        /// <summary>
        /// Narrows the check to one service uid; the parameterless overload above asks the
        /// repository about agents in general.
        /// </summary>
        public Boolean AnyAgentsRunning(String serviceUid)
        {
            return EdaAgentRepo.AnyAgentsRunning(serviceUid);
        }

        public Boolean AnyAgentsRunningInCase(String caseUuid)
        {
            return EdaAgentRepo.AnyAgentsRunningInCase(caseUuid);
        }

        /// <summary>
        /// The list of blocking activities is handed over unchanged, so which activities count as
        /// blocking is decided by the caller.
        /// </summary>
        public Boolean AnyBlockingActivitiesRunning(String caseUuid, IEnumerable<Activities> blockingActivites)
        {
            return EdaAgentRepo.AnyBlockingActivitiesRunning(caseUuid, blockingActivites);
        }

        /// <summary>
        /// Cancelling and stopping are separate repository calls (CancelAgent here, StopAgents
        /// below); this model does not map one onto the other.
        /// </summary>
        public void CancelAgent(String agentUid)
        {
            EdaAgentRepo.CancelAgent(agentUid);
        }

        public void CancelAllAgents(String serviceUid)
        {
            EdaAgentRepo.CancelAllAgents(serviceUid);
        }

        public AgentProgressInfo CurrentThroughput(Activities process)
        {
            return EdaAgentRepo.CurrentThroughput(process);
        }

        public IEnumerable<EdaAgentInfo> GetAgentInfo(String caseUuid)
        {
            return EdaAgentRepo.GetAgentInfo(caseUuid);
        }

        public ICollection<EdaAgent> GetAllNonCancelledAgentsForCase(String caseUuid)
        {
            return EdaAgentRepo.GetAllNonCancelledAgentsForCase(caseUuid);
        }

        public Int32 GetCountOfAgents(IEnumerable<String> caseUuids)
        {
            return EdaAgentRepo.GetCountOfAgents(caseUuids);
        }

        /// <summary>
        /// Retrieve a list of activies which agents are currently running.
        /// This method can be used to display progress info for work
        /// processing in a case if there is no other way to determine
        /// the specific process being done (such as the job manager).
        /// </summary>
        public ICollection<Activities> GetRunningActivitiesForCase(String caseUuid)
        {
            return EdaAgentRepo.GetRunningActivitiesForCase(caseUuid);
        }

        /// <summary>
        /// Used to check if there is any work to do
        /// </summary>
        /// <param name="caseUuid">Case Uuid</param>
        public ICollection<EdaAgent> GetRunningAgents(String caseUuid)
        {
            return EdaAgentRepo.GetRunningAgents(caseUuid);
        }

        /// <summary>
        /// Unlike the single-argument overload, this one filters by activity and yields strings
        /// rather than EdaAgent objects.
        /// </summary>
        public ICollection<String> GetRunningAgents(String caseUuid, Activities activity)
        {
            return EdaAgentRepo.GetRunningAgents(caseUuid, activity);
        }

        public ICollection<EdaAgent> GetRunningAgentsForService(String serviceUid)
        {
            return EdaAgentRepo.GetRunningAgentsForService(serviceUid);
        }

        /// <summary>
        /// All six arguments, including the running flag and the process id, go to the repository
        /// unchanged, and the agent it creates or finds is returned as is.
        /// </summary>
        public EdaAgent InitializeAgent(String agentUid, String serviceUid, String caseUuid, Activities activity, Boolean running,
            Int32 pid)
        {
            return EdaAgentRepo.InitializeAgent(agentUid, serviceUid, caseUuid, activity, running, pid);
        }

        public Boolean IsCancelled(String agentUid)
        {
            return EdaAgentRepo.IsCancelled(agentUid);
        }

        /// <summary>
        /// Re-check priorities on all agents for services and cases that are
        /// currently running.
        /// </summary>
        public void RePrioritizeRunningAgents()
        {
            EdaAgentRepo.RePrioritizeRunningAgents();
        }

        public void StopAgent(String agentUid)
        {
            // Wraps the uid in a one-element array so a single stop uses the same repository call
            // as a batch stop.
            StopAgents(new[] {agentUid});
        }

        public void StopAgents(IEnumerable<String> agentUids)
        {
            EdaAgentRepo.StopAgents(agentUids);
        }

        public void UpdateAgent(EdaAgent agent)
        {
            EdaAgentRepo.UpdateAgent(agent);
        }
    }
}
