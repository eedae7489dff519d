/*
 * Manages a case's full-text indexes by pairing the database records from IIndexRepository with
 * the engine's index folders on disk. PrepareIndexes spreads pending queue items across index
 * storages and creates an index record for any storage that has none. It then asks the repository
 * to queue the indexes that have work. Statistics, fragmentation, document counts and word lists
 * are read straight from the index files through IndexJob and WordListBuilder. RemoveUnusedIndexes
 * and Delete remove both the files and the record, and deletion is gated on the case's
 * IndexerQueueModel.
 */
namespace IXVARO.Eda.Models.CaseModels.Operations
{
    using dtSearch.Engine;
    using VELMELIA.GenUtils.Util;
    using VELMELIA.Logging;
    using IXVARO.EdaData;
    using IXVARO.EdaData.Search;
    using IXVARO.EdaRepository.CaseRepos.Operations;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal sealed class IndexModel : IIndexModel
    {
        #region Fields

        private readonly IEdaCase EdaCase;

        private readonly IIndexRepository IndexRepo;

        #endregion Fields

        #region Constructors

        internal IndexModel(IIndexRepository indexRepository, IEdaCase edaCase)
        {
            IndexRepo = indexRepository;
            EdaCase = edaCase;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Passes true as the third argument, whereas PrepareIndexes passes false when it creates
        /// an index.
        /// </summary>
        public Index AddIxvaroIndex(int storageId, string indexPath)
        {
            return IndexRepo.AddNewIndex(storageId, indexPath, true);
        }

        public void Compact(int storageid)
        {
            Index index = IndexRepo.GetIndex(storageid);
            Compact(index);
        }

        public void ConfigureIndexes()
        {
            IndexRepo.ConfigureIndexes(EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.IndexHome));
        }

        /// <summary>
        /// Deletes the files on disk first and the repository record last.
        /// </summary>
        public void Delete(Index index)
        {
            if (Directory.Exists(index.Path))
            {
                Log.Info("... Deleting physical files");
                DirectoryInfo dir = new DirectoryInfo(index.Path);

                foreach (FileInfo file in dir.GetFiles())
                {
                    // Each file is deleted on its own through Retryable. The lambdas allow another
                    // try while the counter is below 7, return 10000 for every attempt and send
                    // messages to the error log.
                    Retryable.Execute(() =>
                    {
                        file.Delete();
                    },
                          (i, ex) => i < 7,
                          (i, ex) => 10000,
                          (s) =>
                          {
                              Log.Error(s);
                          }
                    );
                }

                try
                {
                    // Removes the folder only if it is now empty. A failure is logged and not
                    // rethrown, so the record below is removed even when files remain.
                    dir.Delete();
                }
                catch (Exception)
                {
                    Log.Error($"Unable to delete directory {index.Path}");
                }
            }

            // Also reached when the folder never existed, so a record without files is still
            // removed.
            Log.Info("... Deleting database record");
            IndexRepo.RemoveIndex(index.StorageId);
        }

        public int DocumentCount(Index index)
        {
            // Reads the engine's document count from disk and casts it to int.
            return (int)IndexJob.GetIndexInfo(index.Path).DocCount;
        }

        public bool Exists(Index index)
        {
            // An index folder with zero documents counts as not existing, so the private
            // Fragmentation reports 0 for it.
            return DocumentCount(index) > 0;
        }

        public int Fragmentation()
        {
            // Sums the fragmentation of every index, for example 3 and 5 give 8, then casts the
            // total to int.
            uint result = 0;
            foreach (Index index in IndexRepo.GetAllIndexes())
            {
                result += Fragmentation(index);
            }

            return (int)result;
        }

        public int Fragmentation(int storageId)
        {
            Index index = IndexRepo.GetIndex(storageId);
            return (int)Fragmentation(index);
        }

        public IEnumerable<Index> GetAllIndexes()
        {
            return IndexRepo.GetAllIndexes();
        }

        public IEnumerable<Index> GetAllIndexesForCustodian(Custodian custodian)
        {
            return IndexRepo.GetAllIndexesForCustodian(custodian.Id);
        }

        public IEnumerable<string> GetAllWords(
            Index index,
            int minHitsPerWord,
            int minWordLength,
            int maxWordLength)
        {
            var result = new List<string>();
            // Runs one word-list pass per letter from a to z with a pattern such as a*. Words
            // starting with a digit or any other character are never returned, and the index is
            // opened once per letter.
            for (char c = 'a'; c <= 'z'; c++)
            {
                using (var enumerator = new WordListBuilder())
                {
                    enumerator.OpenIndex(index.Path);
                    enumerator.ListMatchingWords(c + "*", Int32.MaxValue, 0, 0);
                    for (int i = 0; i < enumerator.Count; i++)
                    {
                        // Words with fewer hits than minHitsPerWord are skipped. The length bounds
                        // below are inclusive at both ends.
                        if (enumerator.GetNthWordCount(i) < minHitsPerWord)
                        {
                            continue;
                        }

                        string word = enumerator.GetNthWord(i);
                        if ((word.Length >= minWordLength) && (word.Length <= maxWordLength))
                        {
                            result.Add(word);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        public Index GetIndex(int storageId)
        {
            return IndexRepo.GetIndex(storageId);
        }

        public IEnumerable<IndexStatistics> GetIndexStatistics()
        {
            // Produces one statistics object per index; the figures are not summed across indexes.
            List<IndexStatistics> result = new List<IndexStatistics>();

            foreach (Index index in IndexRepo.GetAllIndexes())
            {
                result.Add(GetIndexStatistics(index));
            }

            return result;
        }

        public IndexStatistics GetIndexStatistics(Index index)
        {
            // The accumulators start from a new IndexStatistics, so they end up holding only this
            // index's figures.
            IndexStatistics stats = new IndexStatistics();

            stats.Index = index;

            IndexInfo info = IndexJob.GetIndexInfo(index.Path);
            stats.TotalIndexes++;
            stats.DocumentCount += (int)info.DocCount;
            stats.WordCount += (long)info.WordCount;
            stats.Fragmentation += (int)info.Fragmentation;
            stats.IndexSizeBytes += (long)info.IndexSize;
            if (!stats.LastUpdated.HasValue ||
                (info.UpdatedDate > stats.LastUpdated.GetValueOrDefault()))
            {
                stats.LastUpdated = info.UpdatedDate;
            }

            if (index.State > stats.IndexState)
            {
                stats.IndexState = index.State;
            }

            // These counts cover the whole indexer queue, not only this index.
            stats.PendingAdds = EdaCase.IndexerQueueModel.NumberOfPendingAdds();
            stats.PendingDeletes = EdaCase.IndexerQueueModel.NumberOfPendingRemoves();

            return stats;
        }

        public DateTime? LastUpdated()
        {
            DateTime? result = null;

            foreach (Index index in IndexRepo.GetAllIndexes())
            {
                DateTime? updated = IndexJob.GetIndexInfo(index.Path).UpdatedDate;
                // Keeps the latest UpdatedDate across all indexes. With no indexes, the result
                // stays null.
                if (result.HasValue && !(updated > result))
                {
                    continue;
                }

                result = updated;
            }

            return result;
        }

        public int PrepareIndexes(int procSessId)
        {
            IIndexerQueueModel iq = EdaCase.IndexerQueueModel;
            // check whether there are any items in the IndexerQueue
            // (don't auto-assign documents to indicies if there are no items to index)
            // (see VELMELIA-678 for why this was needed)
            if (iq.AnyPendingItemsInQueue(procSessId))
            {
                ICollection<IndexStorageCount> assignedCounts = IndexRepo.GetIndexAssignedStorageCounts(EdaCase.Properties.MaxIndexCount);
                // Ceiling division. With MaxDocumentsPerIndex at 1000 and a largest AssignedCount
                // of 2500, (2500 + 999) / 1000 = 3, so each storage may take up to 3000 documents.
                // Counts that are all zero give 0, which is raised to 1 below.
                int numberOfIndexesToUse = (assignedCounts.Max(x => x.AssignedCount) + EdaCase.Properties.MaxDocumentsPerIndex - 1)
                                            / EdaCase.Properties.MaxDocumentsPerIndex;
                int maxDocsPerIndex;
                if (numberOfIndexesToUse < 1)
                {
                    numberOfIndexesToUse = 1;
                }

                maxDocsPerIndex = EdaCase.Properties.MaxDocumentsPerIndex * numberOfIndexesToUse;

                int total = 1;
                // Keeps assigning batches until the queue assigns 0 items for this session.
                // Setting total to 1 only serves to enter the loop.
                while (total > 0)
                {
                    var availableStorage = assignedCounts
                        .Where(x => x.AssignedCount < maxDocsPerIndex)
                        .FirstOrDefault();
                    // Every storage is at the cap, so the cap grows by another
                    // MaxDocumentsPerIndex and the search repeats.
                    if (availableStorage == null)
                    {
                        maxDocsPerIndex = EdaCase.Properties.MaxDocumentsPerIndex * ++numberOfIndexesToUse;
                    }
                    else
                    {
                        IndexStorageCount selectedStorageCount = availableStorage;
                        // -1 marks a storage with no index yet. A record is created under
                        // IndexHome with a folder named $ followed by the storage id, and the
                        // local copy is updated so the index is not created twice.
                        if (selectedStorageCount.AssignedIndexId == -1)
                        {
                            IndexRepo.AddNewIndex(selectedStorageCount.IndexStorageID, Path.Combine(EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.IndexHome), $@"${selectedStorageCount.IndexStorageID}"), false);
                            selectedStorageCount.AssignedIndexId = selectedStorageCount.IndexStorageID;
                        }

                        // Uses IndexerBatchPartitionSize unless that would pass the cap, and
                        // otherwise only the remainder. With a cap of 3000, 2900 assigned and a
                        // partition size of 500, the batch is 100.
                        int batchSize = (selectedStorageCount.AssignedCount + EdaCase.Properties.IndexerBatchPartitionSize) <= maxDocsPerIndex
                                        ? EdaCase.Properties.IndexerBatchPartitionSize
                                        : maxDocsPerIndex - selectedStorageCount.AssignedCount;
                        total = iq.AssignQueueItemsToIndexStorage(selectedStorageCount.IndexStorageID, batchSize, procSessId);
                        // Updating the local count lets the next pass move on to another storage
                        // once this one reaches the cap.
                        selectedStorageCount.AssignedCount += total;
                    }
                }
            }

            // Runs whether or not any items were assigned above.
            return IndexRepo.QueueIndexesWithWork(procSessId);
        }

        public void RemoveUnusedIndexes()
        {
            // Candidates are storages that have an index attached but no documents assigned.
            var detachCandidates = IndexRepo.GetIndexAssignedStorageCounts(EdaCase.Properties.MaxIndexCount).Where(x => x.AssignedCount == 0 && x.AssignedIndexId != -1);
            if (!detachCandidates.Any())
            {
                return;
            }

            IIndexerQueueModel iq = EdaCase.IndexerQueueModel;
            foreach (var detachCanadidate in detachCandidates)
            {
                if (iq.NumberOfPendingRemoves(detachCanadidate.IndexStorageID) == 0) //If indexerqueue has nothing pending to remove then its safe to remove the index, otherwise skip
                {
                    Index index = IndexRepo.GetIndex(detachCanadidate.IndexStorageID);
                    Delete(index);
                }
            }
        }
        #endregion Methods

        private void Compact(Index index)
        {
            using (IndexJob job = new IndexJob())
            {
                // Compresses the index in place while keeping the existing document ids unchanged.
                job.ActionCompress = true;
                job.IndexingFlags = IndexingFlags.dtsIndexKeepExistingDocIds;
                job.IndexPath = index.Path;
                job.Execute();
            }
        }

        private uint Fragmentation(Index index)
        {
            uint result = 0;
            // For an index with documents, the index info is read twice: once inside Exists and
            // once here.
            if (Exists(index))
            {
                result = IndexJob.GetIndexInfo(index.Path).Fragmentation;
            }

            return result;
        }
    }
}
