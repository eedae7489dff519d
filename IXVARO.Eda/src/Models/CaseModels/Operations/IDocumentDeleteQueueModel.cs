/*
 * Declares enqueueing delete requests at four levels, each tagged with a user name and a session
 * id and returning an int. Agents claim work through GetBatch under their uid, and items are then
 * finished with Dequeue, DequeueAll, Unlock or LogFailedAttempt. ValidateQueue takes the uids of
 * the running agents.
 */
using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Queue of delete requests by document, ixvaro document, source or custodian. Agents claim items
    /// in batches.
    /// </summary>
    public interface IDocumentDeleteQueueModel
    {
        int GetCountOfQueuedItems();

        bool AnyAvailable(int procSessId = 0);

        bool AnyInQueue();

        int EnqueueDocuments(IEnumerable<int> inventoryIds, string userName, int procSessId);
        int EnqueueIxvaroDocuments(IEnumerable<IxvaroDocumentIdentifier> inventoryIds, string userName, int procSessId);
        int EnqueueSources(IEnumerable<int> sourceIds, string userName, int procSessId);
        int EnqueueCustodians(IEnumerable<int> custodianIds, string userName, int procSessId);

        DocumentDeleteQueueItem GetUnlockedQueueItem();

        ICollection<DocumentDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId);

        void Unlock(int id);

        void Dequeue(int id);

        void DequeueAll(IEnumerable<DocumentDeleteQueueItem> items);

        void LogFailedAttempt(int id, string message);

        /// <summary>
        /// toValue defaults to 0, so a call with only the id sets the attempt count back to zero.
        /// </summary>
        void ResetAttempts(int id, int toValue = 0);

        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
