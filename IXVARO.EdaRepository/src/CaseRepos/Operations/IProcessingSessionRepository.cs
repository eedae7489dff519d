/*
 * Declares storage for processing sessions: a session is created from a workflow type, description
 * and state, then referenced by its integer id to change state and attach items and inventory ids.
 */
using System.Collections.Generic;
using IXVARO.EdaData;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	public interface IProcessingSessionRepository
	{
		ProcessingSession AddSession(DefinedWorkflowType workflowType, string description,
		                             ProcessingSessionState sessionState);

	    ProcessingSession GetProcessingSession(int procSessId);

		void UpdateSessionState(int procSessId, ProcessingSessionState newState);

		void AddProcessingSessionItem(ProcessingSessionItem processingSessionItem);

		/// <summary>
		/// Takes an enumerable, so several inventory ids can be attached to one session in one
		/// call.
		/// </summary>
		void AddProcessingSessionInventoryIds(int procSessId, IEnumerable<int> inventoryIds);

		IList<ProcessingSessionItem> GetProcessingSessionItems(int procSessId);

		IList<int> GetProcessingSessionSourceIds(int procSessId);
	}
}
