/*
 * Declares the contract for search indexes keyed by storage id. It covers adding, fetching,
 * compacting, deleting and checking indexes, and reporting document counts, fragmentation,
 * statistics and last update time. It also lists words within hit and length bounds and prepares
 * indexes for a processing session.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData.Search;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IIndexModel
    {
        Index AddIxvaroIndex(int storageId, string indexPath);
        void Compact(int storageId);
        void ConfigureIndexes();
        void Delete(Index index);
        int DocumentCount(Index index);
        bool Exists(Index index);
        int Fragmentation();
        int Fragmentation(int storageId);
        IEnumerable<Index> GetAllIndexes();
        IEnumerable<Index> GetAllIndexesForCustodian(EdaData.Custodian custodian);
        IEnumerable<string> GetAllWords(Index index, int minHitsPerWord, int minWordLength, int maxWordLength);
        Index GetIndex(int storageId);
        IEnumerable<IndexStatistics> GetIndexStatistics();
        IndexStatistics GetIndexStatistics(Index index);
        DateTime? LastUpdated();
        int PrepareIndexes(int procSessId);
        void RemoveUnusedIndexes();
    }
}
