/*
 * Declares a queue keyed by source id. EnqueueSources adds sources with an InventoryProcessState
 * for a session, and GetNextQueueItem returns one item per agent call. Failed attempts, attempt
 * resets and removal all act by source id.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IInventoryQueueItemRepository
    {
        bool AnyAvailable(int procSessId);
        bool AnyItemsInQueue();
        int EnqueueSources(IEnumerable<int> sourceIds, int procSessId, InventoryProcessState processState);
        int GetCountOfQueuedItems();
        InventoryQueueItem GetNextQueueItem(string agentUid, int procSessId);
        void LogFailedAttempt(int sourceId, string message);
        void RemoveFromQueue(int sourceId);
        void ResetAttempts(int sourceId, int toValue);
        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
