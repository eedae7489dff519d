/*
 * Declares the imaging work queue with the same members as the resizing queue contract: enqueue a
 * session, claim a batch for an agent, delete, release or reset claimed rows, and check the queue
 * against running agents.
 */
using ImagingData;
using System.Collections.Generic;

namespace ImagingRepository
{
    public interface IImagingQueueItemRepository
    {
        void DequeueLocked(ICollection<ProductionImagingQueueItem> items);

        bool AnyInQueue();

        void Dequeue(int id);

        void DequeueAllBySessionId(int sessionId);

        int Enqueue(int sessionId);

        ICollection<ProductionImagingQueueItem> GetBatch(int sessionId, int batchSize, string agentUid);

        int GetSessionIdToProcess();

        void LogFailedAttempt(int id, string message);

        void Reset(ICollection<ProductionImagingQueueItem> items);

        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
