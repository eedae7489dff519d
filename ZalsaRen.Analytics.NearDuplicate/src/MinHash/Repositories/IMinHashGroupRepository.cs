/*
 * Stores MinHash grouping data. It maps document ids to fingerprint ids and back, creates and
 * finds named result sets with notes, and records cluster and family assignments. Readers return
 * document-level grouping info, cluster ids, a cluster's fingerprints and a fingerprint's family
 * members, all scoped by result set id.
 */
using System.Collections.Generic;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    public interface IMinHashGroupRepository
    {
        IDictionary<string, int> GetFingerprintIdsForDocuments(IEnumerable<string> docIds);
        IDictionary<string, int> GetDocumentIdsForFingerprints(IEnumerable<int> fingerprints);
        void BulkSetCluster(int resultSet, IEnumerable<KeyValuePair<int, int>> assignments);
        int CreateResultSet(string name);
        bool TryGetResultSetId(string name, out int result);

        string GetNotesForResultSet(int id);
        void SetNotesForResultSet(int id, string value);

        IEnumerable<KeyValuePair<string, GroupingInfo>> GetDocumentLevelResults(int resultSet,
            IEnumerable<string> docIds = null);

        IList<int> GetClusterIds(int resultSet);
        IList<int> GetFingerprintsForCluster(int resultSet, int clusterId);

        void BulkSetFamily(int resultSet, IEnumerable<SimilarFingerprintRecord> batch);

        IList<FamilyMember> GetFamilyForDocument(int resultSet, int fingerprintId);
    }
}
