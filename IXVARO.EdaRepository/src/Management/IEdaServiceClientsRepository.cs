/*
 * Declares storage for service client records keyed by a string uid: registering one with its
 * versions, account and hardware figures, tracking running state and keep-alives, and reading or
 * updating its configuration.
 */
using System;
using System.Collections.Generic;

using IXVARO.EdaData.Management;


namespace IXVARO.EdaRepository.Management
{
	public interface IEdaServiceClientsRepository
	{
		void ChangeRunningState(String uid, bool state);

		bool ConfigurationReloadPending(string uid);

		void DeleteService(string uid);

		ICollection<EdaServiceClient> GetAllServiceClients();

		int GetNumberOfRunningClients();

		EdaServiceClient GetServiceClient(string serviceUid);

		EdaServiceClientConfig GetServiceClientConfig(string serviceUid);

		EdaServiceClient InitializeServiceClient(string serviceUid, bool runningState, int serviceState,
		                                         Version serviceVersion, Version agentVersion, string loggedOnAs,
		                                         int cpuCores, ulong ramGb);

		void KeepAlive(string uid);

		/// <summary>
		/// Takes no uid, only a management store connection string, so it is not scoped to one
		/// service.
		/// </summary>
		void ReloadAllConfigurations(string newManagementStoreConnectionString);

		bool ServiceIsRunning(string serviceUid);

		/// <summary>
		/// Takes a timeout in seconds; the calling client's uid is optional.
		/// </summary>
		IEnumerable<string> TimeoutRunningClients(int timespanInSeconds, string callingClientUid = "");

		void UpdateServiceConfiguration(EdaServiceClient serviceClient);
	}
}
