/*
 * Declares a queue of index operations. QueueIndexOperation adds one IndexOperation over a set of
 * storage ids for a processing session. ReadNext returns a single item per agent call, and Dequeue
 * removes an item by id.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IIndexOperationQueueRepository
    {
        bool AnyAvailable(IndexOperation operation, int procSessId);
        bool AnyInQueue();
        bool AnyInQueue(IndexOperation operation, int procSessId);
        void Dequeue(int queueItemId);
        int QueueIndexOperation(IndexOperation operation, IEnumerable<int> storageIds, int procSessId);
        IndexOperationQueueItem ReadNext(string agentUid, IndexOperation operation, int procSessId);
        int ValidateQueue(IndexOperation operation, IEnumerable<string> runningAgents);
    }
}
