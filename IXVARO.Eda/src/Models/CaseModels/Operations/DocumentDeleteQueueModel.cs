using System.Collections.Generic;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Defines the data model class for interacting with <see cref="DocumentDeleteQueue">document delete queue</see>
    /// elements.
    /// </summary>
    internal sealed class DocumentDeleteQueueModel : IDocumentDeleteQueueModel
    {
        private readonly IEdaCase EdaCase;
        private readonly IDocumentDeleteQueueItemRepository Repository;
        internal DocumentDeleteQueueModel(IDocumentDeleteQueueItemRepository repository, IEdaCase edaCase)
        {
            Repository = repository;
            EdaCase = edaCase;
        }
        /// <summary>
        /// Gets whether any documents are poised for deletion in the queue and available in the case database.
        /// </summary>
        /// <param name="procSessId">
        /// ID of the deletion processing session.  This is to limit the reading of data in the queue that
        /// doesn't belong to the current pass.
        /// </param>
        /// <returns>
        /// True if any documents are in queue and available for deletion from the case database.  False if the
        /// queue is completely empty or if other agents are actively processing the delete queue.
        /// </returns>
        public bool AnyAvailable(int procSessId = 0)
        {
            // A procSessId of 0 is the default passed when no processing session is specified.
            return Repository.AnyAvailable(procSessId);
        }
        /// <summary>
        /// Gets whether any documents are queued for deletion.
        /// </summary>
        /// <returns>True if there are any documents that have been marked for deletion.</returns>
        public bool AnyInQueue()
        {
            return Repository.AnyInQueue();
        }

        /// <summary>
        /// Removes the single queue element with this id.
        /// </summary>
        public void Dequeue(int id)
        {
            Repository.Dequeue(id);
        }

        /// <summary>
        /// Removes all given queue elements in one repository call.
        /// </summary>
        public void DequeueAll(IEnumerable<DocumentDeleteQueueItem> items)
        {
            Repository.DequeueAll(items);
        }
        /// <summary>
        /// Adds custodians to the document delete queue.
        /// </summary>
        /// <param name="custodianIds">Custodians to add to the queue</param>
        /// <param name="userName">Windows user name submitting the queue item</param>
        /// <param name="procSessId">ID of the related processing session.</param>
        /// <returns>Total number of elements in the queue</returns>
        public int EnqueueCustodians(IEnumerable<int> custodianIds, string userName, int procSessId)
        {
            var count = Repository.EnqueueCustodians(custodianIds, userName, procSessId);
            if (count > 0)
            {
                // The case is flagged as having pending work only when something was actually
                // queued. A count of 0 leaves the state untouched.
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
            }
            return count;
        }
        /// <summary>
        /// Adds inventory elements to the document delete queue.
        /// </summary>
        /// <param name="inventoryIds">Inventory elements to add to the queue</param>
        /// <param name="userName">Windows user name submitting the queue item</param>
        /// <param name="procSessId">ID of the related processing session.</param>
        /// <returns>Total number of elements in the queue</returns>
        public int EnqueueDocuments(IEnumerable<int> inventoryIds, string userName, int procSessId)
        {
            var count = Repository.EnqueueDocuments(inventoryIds, userName, procSessId);
            if (count > 0)
            {
                // Same pending-work rule as for custodians: the state is set only for a positive
                // count.
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
            }
            return count;
        }
        /// <summary>
        /// Adds IXVARO documents to the document delete queue.
        /// </summary>
        /// <param name="ixvaroDocIdentifiers">IXVARO doc identifiers to be deleted</param>
        /// <param name="userName">Windows user name submitting the queue item</param>
        /// <param name="procSessId">ID of the related processing session.</param>
        /// <returns>Total number of elements in the queue</returns>
        public int EnqueueIxvaroDocuments(IEnumerable<IxvaroDocumentIdentifier> ixvaroDocIdentifiers, string userName, int procSessId)
        {
            var count = Repository.EnqueueIxvaroDocuments(ixvaroDocIdentifiers, userName, procSessId);
            if (count > 0)
            {
                // Same pending-work rule: the state is set only for a positive count.
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
            }
            return count;
        }
        /// <summary>
        /// Adds data sources to the document delete queue.
        /// </summary>
        /// <param name="sourceIds">Sources to add to the queue</param>
        /// <param name="userName">Windows user name submitting the queue item</param>
        /// <param name="procSessId">ID of the related processing session.</param>
        /// <returns>Total number of elements in the queue</returns>
        public int EnqueueSources(IEnumerable<int> sourceIds, string userName, int procSessId)
        {
            var count = Repository.EnqueueSources(sourceIds, userName, procSessId);
            if (count > 0)
            {
                // Same pending-work rule: the state is set only for a positive count.
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);
            }
            return count;
        }
        /// <summary>
        /// Retrieves a sets of unlocked document ids to be processed in the document deletion step.
        /// </summary>
        /// <param name="batchSize">Size of the queue batch to be retrieved; a good default is 10</param>
        /// <param name="agentUid">The unique id of the active processing agent</param>
        /// <param name="procSessId">
        /// ID of the deletion processing session.  This is to limit the reading of data in the queue that
        /// doesn't belong to the current pass.
        /// </param>
        /// <returns>
        /// Collection of document delete queue elements limited by the provided batchSize parameter.  Elements
        /// in the result set are locked to the agent.
        /// </returns>
        public ICollection<DocumentDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId)
        {
            return Repository.GetBatch(batchSize, agentUid, procSessId);
        }
        /// <summary>
        /// Gets the total number of elements within the queue.
        /// </summary>
        /// <returns>Total count of elements locked and unlocked within the queue</returns>
        public int GetCountOfQueuedItems()
        {
            return Repository.GetCountOfQueuedItems();
        }
        /// <summary>
        /// Gets a single unlocked queue item, returns null if none found
        /// </summary>
        public DocumentDeleteQueueItem GetUnlockedQueueItem()
        {
            return Repository.GetUnlockedQueueItem();
        }
        /// <summary>
        /// Updates a queue item when it has failed processing.
        /// </summary>
        /// <remarks>
        /// In the event of a failed processing attempts, the attempt count is incremented and the lock is
        /// removed to be attempted later.
        /// </remarks>
        /// <param name="id">Id of the queue element that failed</param>
        /// <param name="message">Failure message to be recorded in the table</param>
        public void LogFailedAttempt(int id, string message)
        {
            Repository.LogFailedAttempt(id, message);
        }
        /// <summary>
        /// Resets the number of attempts recorded to a value for the input queue element.
        /// </summary>
        /// <param name="id">Queue element ID</param>
        /// <param name="toValue">The new attempt value; the default is 0</param>
        public void ResetAttempts(int id, int toValue = 0)
        {
            Repository.ResetAttempts(id, toValue);
        }
        /// <summary>
        /// Sets the lock value of a queue element to 0 to allow processing by agents.
        /// </summary>
        /// <param name="id">Queue element id</param>
        public void Unlock(int id)
        {
            Repository.Unlock(id);
        }
        /// <summary>
        /// Validates the queue for stale rows, this will remove them and their locks if the user who queued them is no longer active
        /// and the processing session lacks any active items.
        /// </summary>
        /// <param name="runningAgents">
        /// Collection of agents currently active in the environment.  If nothing is provided, stale queue rows will be
        /// deleted.
        /// </param>
        /// <returns>
        /// Returns the count of available, unlocked items in the queue regardless of the delete status of the stale rows
        /// in the step.
        /// </returns>
        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            return Repository.ValidateQueue(runningAgents);
        }
    }
}
