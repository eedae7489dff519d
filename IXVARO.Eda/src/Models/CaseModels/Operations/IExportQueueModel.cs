/*
 * Declares the queue contract for export work: checking for pending or available entries per
 * process type, queuing an export, claiming batches for an agent identified by agentUid, counting,
 * retrying, dequeuing and validating entries against the names of running agents.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IExportQueueModel
    {
        bool AnyAvailable(int exportId, ProcessType processType);
        bool AnyPendingExports();
        bool AnyPendingExports(ProcessType processType);
        int Dequeue(int queueId);
        void DequeueAll(IEnumerable<ExportQueueItem> items);
        void DequeueAll(int exportId);
        IList<ExportQueueItem> GetBatch(int exportId, int batchSize, string agentUid, ProcessType processType);
        int GetCountForExport(int exportId);
        int GetFirstPendingExportId(ProcessType processType);
        int IncrementAttempts(int queueId);
        int QueueForExport(int exportId, int procSessId = 0);
        void UnlockHalfOfBatch(List<ExportQueueItem> batch);
        int ValidateQueue(ICollection<string> runningAgents);
    }
}
