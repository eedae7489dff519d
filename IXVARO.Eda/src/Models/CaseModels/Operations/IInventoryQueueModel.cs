/*
 * Declares the inventory queue contract. Sources are enqueued singly, as a sequence, or from an
 * IImportSetBuilder, which GetNewBuilder returns. Queue items are then iterated per agent and
 * session, with failed attempts logged, attempts reset and entries removed by source id.
 */
using System.Collections.Generic;
using IXVARO.Eda.Models.ImportSets;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Sources;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IInventoryQueueModel
    {
        bool AnyAvailable(int procSessId = 0);
        bool AnyInQueue();
        /// <summary>
        /// processState defaults to InventoryProcessState.Initializing here and on the sequence
        /// overload.
        /// </summary>
        int EnqueueSource(Source source, int procSessId, InventoryProcessState processState = InventoryProcessState.Initializing);
        int EnqueueSources(IImportSetBuilder builder, int procSessId = 0);
        int EnqueueSources(IEnumerable<Source> sources, int procSessId = 0, InventoryProcessState processState = InventoryProcessState.Initializing);
        int GetCountOfQueuedItems();
        IImportSetBuilder GetNewBuilder();
        IEnumerable<InventoryQueueItem> IterateQueueItems(string agentUid, int procSessId);
        void LogFailedAttempt(int sourceId, string message);
        void RemoveFromQueue(int sourceId);
        void ResetAttempts(int sourceId, int toValue = 0);
        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
