using System.Collections.Generic;


using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Exceptions;

using IXVARO.EdaRepository.CaseRepos.Operations;
using VELMELIA.GenUtils;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Wraps the file delete queue repository and marks the case as having pending work whenever
    /// something new is queued.
    /// </summary>
    internal sealed class FileDeleteQueueModel : IFileDeleteQueueModel
    {
        private readonly IEdaCase EdaCase;
        private readonly IFileDeleteQueueRepository Repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDeleteQueueModel"/> class.
        /// </summary>
        /// <param name="repository">The repo.</param>
        /// <param name="edaCase">The eda case.</param>
        internal FileDeleteQueueModel(IFileDeleteQueueRepository repository, IEdaCase edaCase)
        {
            this.Repository = repository;
            this.EdaCase = edaCase;
        }

        public bool AnyAvailable(int procSessId = 0)
        {
            return this.Repository.AnyAvailable(procSessId);
        }

        public bool AnyInQueue()
        {
            return this.Repository.AnyInQueue();
        }

        /// <summary>
        /// Dequeues the specified Id.
        /// </summary>
        public void Dequeue(int id)
        {
            this.Repository.Dequeue(id);
        }

        /// <summary>
        /// Dequeues all.
        /// </summary>
        public void DequeueAll(IEnumerable<FileDeleteQueueItem> items)
        {
            this.Repository.DequeueAll(items);
        }

        /// <summary>
        /// Enqueues the specified paths.
        /// </summary>
        public void Enqueue(IEnumerable<string> paths, FileDeleteType deleteType, int procSessId, bool sortPathDescending = false)
        {

            // Pending work is flagged only when the repository reports at least one queued row, so
            // an empty or fully rejected path list leaves the case state untouched.
            if(this.Repository.Enqueue(paths, deleteType, procSessId, sortPathDescending) > 0)
            {
                this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase, true);
            }
        }

        public int EnqueueSingle(string path, FileDeleteType deleteType, int procSessId)
        {
            // The same rule as for the batch enqueue applies: the case is marked as having pending
            // work only if a row was actually added, and that count is returned.
            int affected = this.Repository.EnqueueSingle(path, deleteType, procSessId);

            if (affected > 0)
            {
                this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase, true);
            }

            return affected;
        }

        /// <summary>
        /// Gets the next batch of items from the queue, marking them as dequeued.
        /// </summary>
        /// <returns></returns>
        public ICollection<FileDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId = 0)
        {
            // Items returned here are already marked as dequeued for this agent, so they stay
            // locked to it until unlocked or checked by ValidateQueue.
            return this.Repository.GetBatch(batchSize, agentUid, procSessId);
        }

        public int GetCountOfQueuedItems()
        {
            return this.Repository.GetCountOfQueuedItems();
        }

        /// <summary>
        /// Resets the retry counter.
        /// </summary>
        public void ResetAttempts(int id, int toValue = 0)
        {
            // The retry counter is set to toValue, which defaults to 0, rather than being
            // decremented.
            this.Repository.ResetAttempts(id, toValue);
        }

        public void Unlock(int id)
        {
            this.Repository.Unlock(id);
        }

        /// <summary>
        /// Validates the file delete queue locks against the running job agents.
        /// </summary>
        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            return this.Repository.ValidateQueue(runningAgents);
        }
    }
}
