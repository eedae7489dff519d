using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Data access for search indexes and their storage.
    /// </summary>
    public interface IIndexRepository
    {
        /// <summary>
        /// isIxvaroIndex defaults to false, so a caller must pass true to add a IXVARO index.
        /// </summary>
        Index AddNewIndex(int storageId, string path, bool isIxvaroIndex = false);
        void ConfigureIndexes(String indexRoot);
        IList<Index> GetAllIndexes();
        IList<Index> GetAllIndexesForCustodian(int custodianId);
        Index GetIndex(int indexStorageId);
        /// <summary>
        /// maxIndexes caps the number of indexes the counts are reported for.
        /// </summary>
        ICollection<IndexStorageCount> GetIndexAssignedStorageCounts(int maxIndexes);
        /// <summary>
        /// Returns the count of indexes queued for the session.
        /// </summary>
        int QueueIndexesWithWork(int procSessId);
        void RemoveIndex(int indexStorageId);
        void UpdateIndexState(int indexStorageId, IndexStates newState);
    }
}
