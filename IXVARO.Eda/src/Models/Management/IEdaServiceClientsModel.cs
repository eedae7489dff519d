using System;
using System.Collections.Generic;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{

    /// <summary>
    /// The model interface for the groups tab control.
    /// All methods contain database interactions.
    /// </summary>
    public interface IEdaServiceClientsModel
    {
        /// <summary>
        /// Gets the amount of services currently known that are reporting as running.
        /// </summary>
        /// <returns>Number of running services.</returns>
        int GetNumberOfRunningClients();

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        /// <param name="serviceUid">The service's uid.</param>
        /// <returns>The service.</returns>
        EdaServiceClient GetServiceClient(string serviceUid);

        /// <summary>
        /// Retrieves a service's configuration options
        /// </summary>
        /// <param name="serviceUid">The service's identifier when running.</param>
        /// <returns>Service configuration</returns>
        EdaServiceClientConfig GetServiceClientConfig(string serviceUid);

        /// <summary>
        /// Creates and initializes a new service client.
        /// </summary>
        /// <param name="serviceUid">The service's identifier when running.</param>
        /// <param name="runningState">The service's running state.</param>
        /// <param name="serviceState">The service's state.</param>
        /// <param name="serviceVersion">The service's version.</param>
        /// <param name="agentVersion">The agent's version.</param>
        /// <param name="loggedOnAs">The service's logged on user.</param>
        /// <param name="cpuCores">The service's CPU count.</param>
        /// <param name="ramGb">The service's Memory count.</param>
        /// <returns>The newly created service.</returns>
        EdaServiceClient InitializeServiceClient(string serviceUid, bool runningState, int serviceState, Version serviceVersion, Version agentVersion, string loggedOnAs, int cpuCores, ulong ramGb);

        /// <summary>
        /// Changes the running state of a service
        /// </summary>
        /// <param name="uid">service uid</param>
        /// <param name="state">flag to indicate whether running (true) or not (false)</param>
        void ChangeRunningState(string uid, bool state);

        /// <summary>
        /// Updates a service client's keep alive time stamp in the database.
        /// </summary>
        /// <param name="uid">The service client's identifier.</param>
        void KeepAlive(string uid);

        /// <summary>
        /// Gets all services currently stored in the database.
        /// </summary>
        /// <returns>List of all services stored in the database.</returns>
        ICollection<EdaServiceClient> GetAllServiceClients();

        /// <summary>
        /// Deletes a client service from the database.
        /// </summary>
        /// <param name="uid">The client service's identifier.</param>
        /// <remarks>Known as "Remove" within the UI.</remarks>
        void DeleteService(string uid);

        /// <summary>
        /// Determines if the specified service is currently running.
        /// Service must claim to be running, and have checked in recently.
        /// </summary>
        /// <param name="serviceUid">The identifier of the service</param>
        /// <returns>True if the service still has current information.</returns>
        bool ServiceIsRunning(string serviceUid);

        /// <summary>
        /// Marks all service clients not specifically the one calling the method as not running
        /// if they haven't checked in for more than the given timespan value
        /// </summary>
        /// <param name="timespanInSeconds">timespan value</param>
        /// <param name="callingClientUid">uid of the client in order to avoid stopping it</param>
        /// <returns>collection of client uids which were timed out</returns>
        IEnumerable<string> TimeoutRunningClients(int timespanInSeconds, string callingClientUid="");

        /// <summary>
        /// Reloads the configuration of a given analyzer service client
        /// </summary>
        /// <param name="serviceClient">Analyzer service client to update configuration on</param>
        void UpdateServiceConfiguration(EdaServiceClient serviceClient);

        /// <summary>
        /// Reloads all Analyzer Service Client configurations
        /// </summary>
        /// <param name="newManagementStoreConnectionString"></param>
        void ReloadAllConfigurations(string newManagementStoreConnectionString = "");

        /// <summary>
        /// Checks if a client requires to read it's configuration
        /// </summary>
        /// <param name="uid">The service client's identifier.</param>
        bool ConfigurationReloadPending(string uid);
    }
}
