using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Thin wrapper that forwards each queue operation to the export queue repository without extra
    /// logic.
    /// </summary>
    internal sealed class ExportQueueModel : IExportQueueModel
    {
        private readonly IExportQueueItemsRepository ExportQueueRepo;

        internal ExportQueueModel(IExportQueueItemsRepository exportQueueRepository)
        {
            this.ExportQueueRepo = exportQueueRepository;
        }

        /// <summary>
        /// Determines whether any queue items are available for the specified export and process type.
        /// </summary>
        public bool AnyAvailable(int exportId, ProcessType processType)
        {
            return this.ExportQueueRepo.AnyAvailable(exportId, processType);
        }

        public bool AnyPendingExports()
        {
            return this.ExportQueueRepo.AnyPendingExports();
        }

        public bool AnyPendingExports(ProcessType processType)
        {
            return this.ExportQueueRepo.AnyPendingExports(processType);
        }

        /// <summary>
        /// Dequeues a Export Queue Item based off of its queue id
        /// </summary>
        public int Dequeue(int queueId)
        {
            return this.ExportQueueRepo.Dequeue(queueId);
        }

        /// <summary>
        /// Dequeues the specified items.
        /// </summary>
        public void DequeueAll(IEnumerable<ExportQueueItem> items)
        {
            this.ExportQueueRepo.DequeueAll(items);
        }

        /// <summary>
        /// De-queues all items in the queue for the specified export.
        /// </summary>
        public void DequeueAll(int exportId)
        {
            this.ExportQueueRepo.DequeueAll(exportId);
        }

        /// <summary>
        /// Gets the next batch of work for the specified export id
        /// </summary>
        /// <param name="exportId">the id of the export to batch</param>
        /// <param name="batchSize">The size of the batch.</param>
        /// <param name="agentUid">The unique id for the agent.</param>
        /// <returns>
        /// the next batch of items that need processed
        /// </returns>
        public IList<ExportQueueItem> GetBatch(int exportId, int batchSize, string agentUid, ProcessType processType)
        {
            return this.ExportQueueRepo.GetBatch(exportId, batchSize, agentUid, processType);
        }

        public int GetCountForExport(int exportId)
        {
            return this.ExportQueueRepo.GetCountForExport(exportId);
        }

        public int GetFirstPendingExportId(ProcessType processType)
        {
            return this.ExportQueueRepo.GetFirstPendingExportId(processType);
        }

        public int IncrementAttempts(int queueId)
        {
            return this.ExportQueueRepo.IncrementAttempts(queueId);
        }

        /// <summary>
        /// Queues items for the specified export
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="procSessId">The processing session identifier.</param>
        /// <returns>The number of items queued for export.</returns>
        public int QueueForExport(int exportId, int procSessId = 0)
        {
            // Every item is queued with the fixed value 9 as the second argument; callers cannot
            // change it through this method.
            return this.ExportQueueRepo.QueueForExport(exportId, 9, procSessId);
        }

        /// <summary>
        /// Unlocks half of the batch.
        /// </summary>
        public void UnlockHalfOfBatch(List<ExportQueueItem> batch)
        {
            // Half of the given batch is released by the repository so other agents can pick those
            // items up.
            ExportQueueRepo.UnlockHalfOfBatch(batch);
        }

        /// <summary>
        /// Validates the queue locks against the running job agents.
        /// </summary>
        /// <param name="runningAgents">The ids of the job agents that are running.</param>
        /// <returns>The number of locks removed</returns>
        public int ValidateQueue(ICollection<string> runningAgents)
        {
            // Locks held by agents missing from runningAgents are removed; the returned count
            // tells how many were cleared.
            return this.ExportQueueRepo.ValidateQueue(runningAgents);
        }

    }
}
