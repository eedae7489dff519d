/*
 * Declares a queue of export work items. QueueForExport fills it for an export, with procSessId
 * defaulting to 0. GetBatch returns a batch for an agent identified by agentUid and a ProcessType.
 * Dequeue, DequeueAll, IncrementAttempts and UnlockHalfOfBatch act on items afterwards, and
 * ValidateQueue takes the names of running agents.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IExportQueueItemsRepository
    {
        bool AnyAvailable(int exportId, ProcessType processType);
        bool AnyPendingExports();
        bool AnyPendingExports(ProcessType processType);
        int Dequeue(int queueId);
        void DequeueAll(int exportId);
        void DequeueAll(IEnumerable<ExportQueueItem> items);
        IList<ExportQueueItem> GetBatch(int exportId, int batchSize, string agentUid, ProcessType processType);
        int GetCountForExport(int exportId);
        int GetFirstPendingExportId(ProcessType processType);
        int IncrementAttempts(int queueId);
        int QueueForExport(int exportId, int lotusNotesFileCat, int procSessId = 0);
        void UnlockHalfOfBatch(List<ExportQueueItem> batch);
        int ValidateQueue(ICollection<string> runningAgents);
    }
}
