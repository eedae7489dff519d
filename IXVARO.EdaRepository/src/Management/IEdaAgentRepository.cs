using IXVARO.EdaData;
using IXVARO.EdaData.Management;

using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for the worker agent records in the management store: starting, tracking,
	/// cancelling and prioritising agents across cases and services.
	/// </summary>
	public interface IEdaAgentRepository
	{
		/// <summary>
		/// Checks to see if ANY agents are running
		/// </summary>
		/// <returns>True if running, false if none are running</returns>
		bool AnyAgentsRunning();

		/// <summary>
		/// Checks to see if ANY agents are running for a specific service
		/// </summary>
		/// <param name="serviceUid">The service Uid</param>
		/// <returns>True if running, false if none are running</returns>
		bool AnyAgentsRunning(string serviceUid);

		/// <summary>
		/// This method returns true if ANY agents are active / running within the case
		/// </summary>
		/// <param name="caseUuid">The case to look in</param>
		/// <returns>True if agents are running in the case (no matter what type), false otherwise.</returns>
		bool AnyAgentsRunningInCase(string caseUuid);

		/// <summary>
		/// Checks to see if ANY blocking agents are running
		/// </summary>
		/// <returns>True if running, false if none are running</returns>
		bool AnyBlockingActivitiesRunning(string caseUuid, IEnumerable<Activities> blockingActivites);

		/// <summary>
		/// Mark the specified agent as cancelled in the database.
		/// </summary>
		/// <param name="agentUid">The Uid of the agent to cancel</param>
		void CancelAgent(string agentUid);

		/// <summary>
		/// Mark all running agents for the specified service as cancelled in the database.
		/// </summary>
		/// <param name="serviceUid">The service</param>
		void CancelAllAgents(string serviceUid);

		/// <summary>
		/// Get the current throughput information (agents running, items left, items done) for the specified activity / activities
		/// in the case
		/// </summary>
		/// <param name="process">The specific or grouped activity to return info on</param>
		/// <returns>A containing information relevant to the process workload / agents running</returns>
		AgentProgressInfo CurrentThroughput(Activities process);

		/// <summary>
		/// Gets a collection of agent info for currently running agents for a specific case
		/// </summary>
		/// <param name="caseUuid">The case to get running agents for</param>
		/// <returns>A collection of running or paused agent info</returns>
		IEnumerable<EdaAgentInfo> GetAgentInfo(string caseUuid);

		/// <summary>
		/// Returns agent listings for non-cancelled agents in a case.
		/// </summary>
		/// <param name="caseUuid">The case to query</param>
		/// <returns>A EdaAgent object containing information about the query agent</returns>
		ICollection<EdaAgent> GetAllNonCancelledAgentsForCase(string caseUuid);

		/// <summary>
		/// Gets a count of all agents in the database. This would be number of all agents from all clients, all cases,
		/// all services. We are using the count to determine if we need to reset the agent win32 kernel event. The count
		/// will be 0 if there are no agents on a fresh database.
		/// </summary>
		int GetCountOfAgents(IEnumerable<string> caseUuids);

		/// <summary>
		/// Gets a list of running activities.
		/// </summary>
		/// <param name="caseUuid">The case to query</param>
		/// <returns>An enumerable list of Activities</returns>
		ICollection<Activities> GetRunningActivitiesForCase(string caseUuid);

		/// <summary>
		/// Returns agent listings for running agents in a case.
		/// </summary>
		/// <param name="caseUuid">The case to query</param>
		/// <returns>A EdaAgent object containing information about the query agent</returns>
		ICollection<EdaAgent> GetRunningAgents(string caseUuid);

		/// <summary>
		/// Returns agent listings for running agents in a case working on the specified activity.
		/// </summary>
		/// <param name="caseUuid">The case to query</param>
		/// <param name="activity">The activity to match</param>
		/// <returns>The matching agents</returns>
		ICollection<string> GetRunningAgents(string caseUuid, Activities activity);

		/// <summary>
		/// Returns running agent listings for the specified service.
		/// </summary>
		/// <param name="serviceUid">The service to query for</param>
		/// <returns>EdaAgent objects from running listing</returns>
		ICollection<EdaAgent> GetRunningAgentsForService(string serviceUid);

		/// <summary>
		/// Initializes an agent in the database with the given settings (specifically running, to indicate it should
		/// be shown in the agent list).
		/// </summary>
		/// <param name="agentUid">The agent identifier</param>
		/// <param name="serviceUid">The identifier of the service that launched the agent</param>
		/// <param name="caseUuid">The case that the agent operates on</param>
		/// <param name="activity">The activity the agent is to do</param>
		/// <param name="running">Running or Idle - in progress</param>
		/// <param name="pid">The system PIDs of the agent process</param>
		/// <returns>The successfully inserted agent listing</returns>
		EdaAgent InitializeAgent(string agentUid, string serviceUid, string caseUuid, Activities activity,
		                         bool running, int pid);

		/// <summary>
		/// Query if an agent is cancelled.
		/// </summary>
		/// <param name="agentUid">The running Agent</param>
		/// <returns>True if cancelled, false otherwise</returns>
		bool IsCancelled(string agentUid);

		/// <summary>
		/// Re-prioritizes all running activities for all agents so that activities lower in the list get
		/// more priority - which is helpful when one case is hogging all services
		/// </summary>
		void RePrioritizeRunningAgents();

		/// <summary>
		/// Send agents the stop command.
		/// </summary>
		/// <param name="agentUids">The agents to send the command to</param>
		void StopAgents(IEnumerable<string> agentUids);

		/// <summary>
		/// Update the agent information in the database to match what is found in the
		/// incoming agent instance.
		/// </summary>
		/// <param name="agent">The Agent listing to update in the database</param>
		void UpdateAgent(EdaAgent agent);

	}
}
