using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Work queue for analyzer agents. Items are taken by agent UID and process type, usually
    /// within one process session, and are removed again when their agent is no longer running.
    /// </summary>
    public interface IAnalyzerQueueItemRepository
    {
        /// <summary>
        /// Adds the queue item to the analyzer queue
        /// </summary>
        /// <param name="queueItem">The item to add</param>
        void AddItemToQueue(AnalyzerQueueItem queueItem);

        /// <summary>
        /// Returns true if at least one item exists in the case's analyzer queue items with the supplied process type
        /// that is not marked as complete.
        /// </summary>
        /// <param name="processType">The analyzer type to search for.</param>
        /// <param name="procSessId">Analysis run to base availability on.</param>
        /// <returns>True if it is available, false if not</returns>
        bool AnyAvailable(ProcessType processType, int procSessId);

        /// <summary>
        /// Determines if the queue contains any items pertinent to a particular agent.
        /// </summary>
        /// <param name="processType">The process type we're searching for.</param>
        /// <returns>True if the queue contains any items.</returns>
        bool AnyItemsInQueue(ProcessType processType);

        /// <summary>
        /// Dequeues an item from the queue
        /// </summary>
        /// <param name="queueItemId">Queue item to dequeue.</param>
        void Dequeue(int queueItemId);

        /// <summary>
        /// Counts the items queued for the given process type across all process sessions, because
        /// no session ID is taken.
        /// </summary>
        int GetCountOfQueuedItems(ProcessType processType);

        /// <summary>
        /// Reports whether the given agent UID is still recorded as owning the queue entry for this
        /// inventory item. An agent can lose ownership once ValidateQueue removes entries held by
        /// agents that are no longer running.
        /// </summary>
        bool IsAgentStillOwner(int inventoryId, string agentUid);

        /// <summary>
        /// Adds the items of a given source to the queue.
        /// </summary>
        /// <param name="sourceId">SourceId of the source to get items for.</param>
        /// <param name="procSessId">The process session to queue the items for.</param>
        int QueueSource(int sourceId, int procSessId);

        /// <summary>
        /// Obtains an analyzer queue item with the given agent UID and process type.
        /// </summary>
        /// <param name="agentUid">Agent UID to mark the inventory item with</param>
        /// <param name="processType">The process type of the queue item to get.</param>
        /// <param name="procSessId">The process session to get items for.</param>
        /// <returns>The queue item</returns>
        AnalyzerQueueItem ReadNext(string agentUid, ProcessType processType, int procSessId);

        /// <summary>
        /// Resets the attempts count to a given value
        /// </summary>
        /// <param name="queueItemId">ID of queue to change.</param>
        /// <param name="newAttemptValue">Value to use.</param>
        /// <param name="newProcessState">Analyzer process state value to set</param>
        void ResetAttempts(int queueItemId, int newAttemptValue, AnalysisProcessState newProcessState);

        /// <summary>
        /// If document cannot be analyzed by a running 32-bit engine (failure, not supported, etc.), then the queue will transition
        /// all services/analyzers as needed so processing can continue on 32-bit outside engines, or try again on the 64-bit services.
        /// </summary>
        /// <param name="inventoryId">The inventory item id of the document to update.</param>
        /// <param name="actionType">The 32-bit analysis action type which determines the needed analyzers and state transition.</param>
        void UpdateDocumentFor32BitAnalysis(int inventoryId, AnalysisActionType actionType);

        /// <summary>
        /// Updates the error message for a queue item
        /// </summary>
        /// <param name="queueItemId">Queue Id to modify.</param>
        /// <param name="message">The message to add to this queue item.</param>
        void UpdateErrorMessageOnQueueItem(int queueItemId, string message);

        /// <summary>
        /// This method is to ensure that there are no dead agents in the queue
        /// </summary>
        /// <param name="processType">The process type of agents to validate for.</param>
        /// <returns>Number of records that have been dequeued.</returns>
        int ValidateQueue(ICollection<string> runningAgents, ProcessType processType);
    }
}
