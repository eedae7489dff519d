using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the agent/job controller.
    /// All methods contain database interactions.
    /// </summary>
    public interface IEdaAgentModel
    {
        /// <summary>
        /// Gets a collection of info for the case's jobs and agents based on the specified case uuid, from the agent data table.
        /// </summary>
        /// <param name="caseUuid">Uuid of the case the agent is processing.</param>
        /// <returns>Case agent information.</returns>
        IEnumerable<EdaAgentInfo> GetAgentInfo(string caseUuid);

        /// <summary>
        /// Gets the number of all known agents across the given cases.
        /// </summary>
        /// <param name="caseUuids">Uuids of the cases.</param>
        /// <returns>Number of agents.</returns>
        int GetCountOfAgents(IEnumerable<string> caseUuids);

        /// <summary>
        /// Gets a collection of EdaAgent objects based on the specified case uuid.
        /// </summary>
        /// <param name="caseUuid">Uuid of the case.</param>
        /// <returns>Collection of agents.</returns>
        ICollection<EdaAgent> GetAllNonCancelledAgentsForCase(string caseUuid);

        /// <summary>
        /// gets a collection of all EdaAgent's belonging to a service which are marked as running
        /// </summary>
        /// <param name="serviceUid">the corresponding service's uid</param>
        /// <returns>
        /// A collection of the currently running EdaAgent's
        /// </returns>
        ICollection<EdaAgent> GetRunningAgentsForService(string serviceUid);

        /// <summary>
        /// gets a list of the training/analysis type activities which are currently running
        /// on the analyzer servers
        /// </summary>
        /// <param name="caseUuid">case uuid value</param>
        /// <returns>list of activities</returns>
        ICollection<Activities> GetRunningActivitiesForCase(string caseUuid);

        /// <summary>
        /// Checks if an agent with the specified uid is marked cancelled
        /// </summary>
        /// <param name="agentUid">uid of the agent</param>
        /// <returns>true if cancelled, false if otherwise</returns>
        bool IsCancelled(string agentUid);

        /// <summary>
        /// Checks whether any known agents across all cases are 'running'
        /// </summary>
        /// <returns>true if any agent is 'running'</returns>
        bool AnyAgentsRunning();

        /// <summary>
        /// Checks whether any known agents across all cases are 'running'
        /// with the specified service identifier
        /// </summary>
        /// <param name="serviceUid">service identifier</param>
        /// <returns>true if any agent of the service is running</returns>
        bool AnyAgentsRunning(string serviceUid);

        /// <summary>
        /// Updates the information of a known agent.
        /// </summary>
        /// <param name="agent">Agent object.</param>
        void UpdateAgent(EdaAgent agent);

        /// <summary>
        /// Initializes the agent object based on the agent uid.
        /// </summary>
        /// <param name="agentUid">agent uid</param>
        /// <param name="serviceUid">service uid</param>
        /// <param name="caseUuid">case uuid</param>
        /// <param name="activity"></param>
        /// <param name="running"></param>
        /// <returns>returns the associated agent object.</returns>
        EdaAgent InitializeAgent(string agentUid, string serviceUid, string caseUuid, Activities activity, bool running, int pid);


        /// <summary>
        /// Stops the currently running agent.
        /// </summary>
        /// <param name="agentUid">Uid of the agent to stop.</param>
        /// <remarks>This is not cancelling the agent's work; instead it stops tracking the agent.</remarks>
        void StopAgent(string agentUid);

        /// <summary>
        /// Stops the currently running agents.
        /// </summary>
        /// <param name="agentUids">Collection of Uid of the agents to stop.</param>
        /// <remarks>This is not cancelling the agent's work; instead it stops tracking the agent.</remarks>
        void StopAgents(IEnumerable<string> agentUids);

        /// <summary>
        /// Cancels the currently running agent based on the specified agent uid.
        /// </summary>
        /// <param name="agentUid">The agent's uid.</param>
        void CancelAgent(string agentUid);

        /// <summary>
        /// Cancels all known agents for the specified service
        /// </summary>
        /// <param name="serviceUid">The service's uid.</param>
        void CancelAllAgents(string serviceUid);

        /// <summary>
        /// Gets the agents currently running in all cases.
        /// </summary>
        /// <param name="caseUuid">Uuid of current case.</param>
        /// <returns>List of agents for all cases.</returns>
        ICollection<EdaAgent> GetRunningAgents(string caseUuid);

        /// <summary>
        /// Gets the agents currently running the specified activity.
        /// </summary>
        /// <param name="caseUuid">Uuid of current case.</param>
        /// <param name="activity">Activity to check the agents for.</param>
        /// <returns>Collection of agent identifiers.</returns>
        ICollection<string> GetRunningAgents(string caseUuid, Activities activity);

        /// <summary>
        /// Gets the current throughput performance for the given process.
        /// </summary>
        /// <param name="process">The processing of work.</param>
        /// <returns>AgentThroughput.</returns>
        AgentProgressInfo CurrentThroughput(Activities process);

        /// <summary>
        /// Checks whether any agent is currently running for the given case with a blocking activity
        /// </summary>
        /// <param name="caseUuid">Case UUID to check</param>
        /// <param name="blockingActivites">
        /// A collection of activities that block a work flow; it is tested if any of these activities'
        /// agents are running for the given case.
        /// </param>
        /// <returns>
        /// true if the any agents are running for the case 
        /// with an activity contained in the given collection.
        /// </returns>
        bool AnyBlockingActivitiesRunning(string caseUuid, IEnumerable<Activities> blockingActivites);
        
        /// <summary>
        /// Looks at all agents for all clients and increases/decreases their priority based on time running vs. number of agents
        /// running
        /// </summary>
        void RePrioritizeRunningAgents();

        /// <summary>
        /// Checks whether any agent is currently running for the given case
        /// </summary>
        /// <param name="caseUuid">Case UUID to check</param>
        /// <returns>
        /// true if any agents are running for the case.
        /// </returns>
        bool AnyAgentsRunningInCase(string caseUuid);
    }
}
