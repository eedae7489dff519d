/*
 * Declares the queue contract for file deletion: paths are enqueued with a FileDeleteType and a
 * processing session id, claimed in batches per agent, then dequeued, unlocked or reset.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IFileDeleteQueueModel
    {
        bool AnyAvailable(int procSessId = 0);
        bool AnyInQueue();
        void Dequeue(int id);
        void DequeueAll(IEnumerable<FileDeleteQueueItem> items);
        /// <summary>
        /// sortPathDescending is optional and defaults to false.
        /// </summary>
        void Enqueue(IEnumerable<string> paths, FileDeleteType deleteType, int procSessId, bool sortPathDescending = false);
        int EnqueueSingle(string path, FileDeleteType deleteType, int procSessId);
        ICollection<FileDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId = 0);
        int GetCountOfQueuedItems();
        void ResetAttempts(int id, int toValue = 0);
        void Unlock(int id);
        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
