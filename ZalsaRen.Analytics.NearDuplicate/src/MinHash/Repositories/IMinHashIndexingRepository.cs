/*
 * Adds indexing to the similarity store: it stores comparison results, reads fingerprints within a
 * size range, lists unindexed fingerprint sizes, and resets indexing.
 */
using System.Collections.Generic;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;
using ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    public interface IMinHashIndexingRepository : ISimilarityRepository
    {
        void InsertResults(IEnumerable<ComparisonResult> results);
        IList<FingerprintRecord> GetFingerprintsInSizeRange(int minSize, int maxSize);
        void ResetIndexing();
        IEnumerable<int> GetUnindexedFingerprintSizes();
    }
}
