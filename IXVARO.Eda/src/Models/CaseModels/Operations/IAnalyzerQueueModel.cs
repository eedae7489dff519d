/*
 * Declares a work queue of inventory items for analysis agents, with most members partitioned by
 * ProcessType. An agent takes an item with ReadNext, passing its agent uid and a processing
 * session id. It can check with IsAgentStillOwner whether the item is still its own, then removes
 * it with Dequeue or with DequeueAndLogException. ValidateQueue takes the uids of the running
 * agents.
 */
using System;
using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Sources;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IAnalyzerQueueModel
    {
        int GetCountOfQueuedItems(ProcessType processType);

        /// <summary>
        /// procSessId defaults to 0 here and in QueueSource, whereas ReadNext and EnqueueSingle
        /// require a session id.
        /// </summary>
        bool AnyAvailable(ProcessType processType, int procSessId = 0);

        bool AnyInQueue(ProcessType processType);

        void QueueSource(Source source, int procSessId = 0);

        /// <returns>the number of queue cycles it took to find and repair</returns>
        int ValidateQueue(ICollection<string> runningAgents, ProcessType processType);

        AnalyzerQueueItem ReadNext(string agentUid, ProcessType processType, int procSessId);

        /// <summary>
        /// Return true if this agent still owns the queue item, false otherwise.
        /// </summary>
        bool IsAgentStillOwner(int inventoryId, string agentUid);

        void Dequeue(AnalyzerQueueItem queueItem);

        void DequeueAndLogException(AnalyzerQueueItem queueItem, string inventoryItemFullPath, int agentInstanceId, Exception ex = null);

        void UpdateDocumentFor32BitAnalysis(int inventoryId, AnalysisActionType actionType);

        void UpdateErrorMessageOnQueueItem(int queueItemId, string message);

        void EnqueueSingle(InventoryItem item, AnalysisProcessState processState, int procSessId);

        /// <summary>
        /// Sets the attempt count to a caller-given value together with a new process state, rather
        /// than only clearing it.
        /// </summary>
        void ResetAttempts(int queueItemId, int newAttemptValue, AnalysisProcessState newProcessState);
    }
}
