/*
 * Answers similarity queries: similar documents for a document id, whether any exist, and whether
 * results are up to date. It also returns similar fingerprint records for one fingerprint or for a
 * batch keyed by fingerprint.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface ISimilarityRepository
    {
        IEnumerable<SimilarityRecord> GetSimilarDocuments(string id);
        bool HasSimilarDocuments(string id);
        bool GetIsUpToDate();
        IEnumerable<SimilarFingerprintRecord> GetSimilars(int fingerprintId);

        IEnumerable<KeyValuePair<int, IList<SimilarFingerprintRecord>>> GetSimilars(
            IList<int> fingerprints);
    }
}
