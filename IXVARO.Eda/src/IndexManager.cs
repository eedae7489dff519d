/*
 * Queues index compaction and rebuild work for a case. Each request first records a maintenance
 * processing session, then enqueues the operation for the given index storage ids under that
 * session's id. Nothing is recorded or queued while indexing is disabled for the case.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.EdaRepository;
using IXVARO.EdaData.Search;
using IXVARO.EdaData;

namespace IXVARO.Eda
{
	/// <summary>
	/// Handles search index maintenance tasks and associated case database records maintenance.
	/// </summary>
    public class IndexManager : IIndexManager
    {
        /// <summary>
        /// The case supplies the indexing flag and every model used here; it is set once in the
        /// constructor.
        /// </summary>
        private readonly IEdaCase EdaCase;

        public IndexManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        public void QueueIndexCompact(IEnumerable<int> indexStorageIds)
        {
            if (EdaCase.Properties.IndexingEnabled)
            {
				var sessionRecord = EdaCase.ProcessingSessionModel.AddSession(DefinedWorkflowType.MaintenancePurge, "Compacting", 0);
				EdaCase.IndexerQueueModel.EnqueueOperation(IndexOperation.Compact, indexStorageIds, sessionRecord.Id);
            }
        }

        public void QueueIndexRebuild()
        {
            if (EdaCase.Properties.IndexingEnabled)
            {
				// Collects every index's StorageId. The overload called next checks the indexing
				// flag again before queuing.
				var indexStorageIds = EdaCase.IndexModel.GetAllIndexes().Select(x => x.StorageId).ToList();
                QueueIndexRebuild(indexStorageIds);
            }
        }

        public void QueueIndexRebuild(Custodian custodian)
        {
	        if (!EdaCase.Properties.IndexingEnabled) return;

	        // Limits the rebuild to the indexes belonging to one custodian.
	        var indexStorageIds = EdaCase.IndexModel.GetAllIndexesForCustodian(custodian).Select(x => x.StorageId).ToList();
	        QueueIndexRebuild(indexStorageIds);
        }

		public void QueueIndexRebuild(IEnumerable<int> indexStorageIds)
		{
			if (EdaCase.Properties.IndexingEnabled)
			{
				var sessionRecord = EdaCase.ProcessingSessionModel.AddSession(DefinedWorkflowType.MaintenancePurge, "Re-indexing", 0);
				EdaCase.IndexerQueueModel.EnqueueOperation(IndexOperation.Rebuild, indexStorageIds, sessionRecord.Id);
			}
		}
			
	}
}
