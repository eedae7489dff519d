/*
 * Declares a queue of file paths to delete, scoped by processing session id. Paths go in singly or
 * in bulk, GetBatch hands a batch to an agent, and Dequeue, Unlock and ResetAttempts act on single
 * items by id.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IFileDeleteQueueRepository
    {
        bool AnyAvailable(int procSessId);
        bool AnyInQueue();
        void Dequeue(int id);
        void DequeueAll(IEnumerable<FileDeleteQueueItem> items);
        int Enqueue(IEnumerable<string> paths, FileDeleteType deleteType, int procSessId, bool sortPathDescending);
        int EnqueueSingle(string path, FileDeleteType deleteType, int procSessId);
        ICollection<FileDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId);
        int GetCountOfQueuedItems();
        /// <summary>
        /// toValue defaults to 0, so callers that omit it pass zero.
        /// </summary>
        void ResetAttempts(int id, int toValue = 0);
        void Unlock(int id);
        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
