/*
 * Declares the resizing work queue: enqueue a session's items, claim a batch for an agent, delete,
 * release or reset claimed rows, pick a session to process and release rows held by agents not
 * running.
 */
using ImagingData;
using System.Collections.Generic;

namespace ImagingRepository
{
    public interface IResizingQueueItemRepository
    {
        bool AnyInQueue();

        void Dequeue(int id);

        void DequeueAllBySessionId(int sessionId);

        void DequeueLocked(ICollection<ProductionImagingQueueItem> items);

        int Enqueue(int sessionId);

        ICollection<ProductionImagingQueueItem> GetBatch(int sessionId, int batchSize, string agentUid);

        int GetSessionIdToProcess();

        void LogFailedAttempt(int id, string message);

        void Reset(ICollection<ProductionImagingQueueItem> items);

        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
