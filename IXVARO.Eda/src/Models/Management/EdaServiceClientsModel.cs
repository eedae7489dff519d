/*
 * Exposes the agent service client operations, such as state changes, keep-alives, configuration
 * reloads and lookups, by forwarding each call to one injected service clients repository under
 * the same method name. Arguments pass through unchanged and results are returned as the
 * repository gives them, so timeout, running-state and configuration rules are decided in the
 * repository. The repository reference, set once in the constructor, is the only state.
 */
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Model for the agent service data and operations.
    /// </summary>
    internal sealed class EdaServiceClientsModel : IEdaServiceClientsModel
    {
        /// <summary>
        /// The service clients repository to use.
        /// </summary>
        private readonly IEdaServiceClientsRepository ServiceClientsRepo;

        /// <summary>
        /// Creates a new service clients model.
        /// </summary>
        /// <param name="edaServiceClientsRepository">The service clients repository to use.</param>
        internal EdaServiceClientsModel(IEdaServiceClientsRepository edaServiceClientsRepository)
        {
            // Stored without a null check, so a null repository only fails once a method is
            // called.
            ServiceClientsRepo = edaServiceClientsRepository;
        }

        /// <inheritdoc />
        public void ChangeRunningState(string uid, bool state)
        {
            ServiceClientsRepo.ChangeRunningState(uid, state);
        }

        /// <inheritdoc />
        public bool ConfigurationReloadPending(string uid)
        {
            return ServiceClientsRepo.ConfigurationReloadPending(uid);
        }

        /// <inheritdoc />
        public void DeleteService(string uid)
        {
            ServiceClientsRepo.DeleteService(uid);
        }

        /// <inheritdoc />
        public ICollection<EdaServiceClient> GetAllServiceClients()
        {
            return ServiceClientsRepo.GetAllServiceClients();
        }

        /// <inheritdoc />
        public int GetNumberOfRunningClients()
        {
            return ServiceClientsRepo.GetNumberOfRunningClients();
        }

        /// <inheritdoc />
        public EdaServiceClient? GetServiceClient(string serviceUid)
        {
            return ServiceClientsRepo.GetServiceClient(serviceUid);
        }

        /// <inheritdoc />
        public EdaServiceClientConfig? GetServiceClientConfig(string serviceUid)
        {
            return ServiceClientsRepo.GetServiceClientConfig(serviceUid);
        }

        /// <inheritdoc />
        public EdaServiceClient InitializeServiceClient(string serviceUid, bool runningState, int serviceState, Version serviceVersion, Version agentVersion,
            string loggedOnAs, int cpuCores, ulong ramGb)
        {
            // All eight values are forwarded in the declared order; serviceState and cpuCores are
            // both int, so swapping them in either signature would still compile.
            return ServiceClientsRepo.InitializeServiceClient(serviceUid, runningState, serviceState, serviceVersion, agentVersion, loggedOnAs, cpuCores, ramGb);
        }

        /// <inheritdoc />
        public void KeepAlive(string uid)
        {
            ServiceClientsRepo.KeepAlive(uid);
        }

        /// <inheritdoc />
        public void ReloadAllConfigurations(string newManagementStoreConnectionString = "")
        {
            // When the caller omits the argument, the repository receives an empty string rather
            // than no value.
            ServiceClientsRepo.ReloadAllConfigurations(newManagementStoreConnectionString);
        }

        /// <inheritdoc />
        public bool ServiceIsRunning(string serviceUid)
        {
            return ServiceClientsRepo.ServiceIsRunning(serviceUid);
        }

        /// <inheritdoc />
        public IEnumerable<string> TimeoutRunningClients(int timespanInSeconds, string callingClientUid = "")
        {
            // Both arguments reach the repository as given, with an omitted callingClientUid
            // arriving as an empty string, and the returned sequence is neither copied nor
            // enumerated here.
            return ServiceClientsRepo.TimeoutRunningClients(timespanInSeconds, callingClientUid);
        }

        /// <inheritdoc />
        public void UpdateServiceConfiguration(EdaServiceClient serviceClient)
        {
            ServiceClientsRepo.UpdateServiceConfiguration(serviceClient);
        }

    }
}
