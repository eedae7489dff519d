/*
 * Holds the value types that the MinHash repositories pass around: family members, grouping info
 * and indexed fingerprint records. It also holds a repository that deletes rows from the NearDupe
 * tables. FingerprintRecord converts the stored byte fingerprint into an int array once, at
 * construction. MinHashDeletionRepository removes documents by ID in one statement. As a separate
 * call, it removes fingerprints that no document row still refers to.
 */
using System;
using System.Linq;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    /// <summary>
    /// A document in the representative set of a document family.
    /// </summary>
    public struct FamilyMember
    {
        private readonly int _fingerprintId;
        private readonly bool _isMaster;
        private readonly float _score;

        public FamilyMember(int fingerprintId, bool isMaster, float similarity)
        {
            _fingerprintId = fingerprintId;
            _isMaster = isMaster;
            _score = similarity;
        }

        public int FingerprintId => _fingerprintId;

        public bool IsMaster => _isMaster;

        public float Score => _score;
    }

    public class GroupingInfo
    {
        private readonly int _clusterMaster;
        private readonly string _familyMaster;
        private readonly float _similarity;

        /// <summary>
        /// Only familyMaster is checked for null; the cluster master and similarity are stored
        /// exactly as given.
        /// </summary>
        public GroupingInfo(int clusterMaster, string familyMaster, float similarity)
        {
            if (familyMaster == null)
                throw new ArgumentNullException(nameof(familyMaster));

            _clusterMaster = clusterMaster;
            _familyMaster = familyMaster;
            _similarity = similarity;
        }

        public int ClusterMaster => _clusterMaster;

        public string FamilyMaster => _familyMaster;

        public float Similarity => _similarity;
    }

    /// <summary>
    /// POD describing an indexed minhash fingerprint.
    /// </summary>
    public class FingerprintRecord 
    {
        private readonly int _id;
        private readonly int _textSize;
        private readonly bool _indexUpToDate;
        private readonly int[] _fingerprint;

        public FingerprintRecord(int id, int textSize, byte[] fingerprint, bool indexUpToDate)
        {
            _id = id;
            _textSize = textSize;
            _indexUpToDate = indexUpToDate;

            // Reinterprets the bytes as ints in the platform's byte order, so a 16-byte
            // fingerprint yields 4 ints. Because the bytes are copied into a new array, later
            // changes to the caller's byte array do not reach Fingerprint.
            _fingerprint = new int[fingerprint.Length / 4];
            Buffer.BlockCopy(fingerprint, 0, _fingerprint, 0, fingerprint.Length);
        }

        /// <summary>
        /// The fingerprint's ID.
        /// </summary>
        public int Id => _id;

        /// <summary>
        /// The size of the fingerprint source data.
        /// </summary>
        public int TextSize => _textSize;

        /// <summary>
        /// The underlying fingerprint data.
        /// </summary>
        public int[] Fingerprint => _fingerprint;

        public bool IndexUpToDate => _indexUpToDate;
    }

    public class MinHashDeletionRepository : Project.Database.IDeletionRepository
    {
        private readonly IXVARO.Analytics.Common.Database.IDatabase _database;

        public MinHashDeletionRepository(IXVARO.Analytics.Common.Database.IDatabase database)
        {
            if (database == null) throw new ArgumentNullException(nameof(database));

            _database = database;
        }

        /// <inheritdoc />
        public void DeleteDocuments(System.Collections.Generic.List<string> docIds)
        {
            // This query is lazy, so ToSqlDataRecord runs only when the parameter value is
            // enumerated during execution.
            var list = from id in docIds
                select SqlHelpers.ToSqlDataRecord(id);

            _database.ExecuteNonQuery("DELETE FROM NearDupe.Document WHERE docId IN (SELECT docId FROM @input);",
                System.Data.CommandType.Text,
                new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@input", System.Data.SqlDbType.Structured)
                    {
                        // An empty list is sent as null rather than as an empty sequence.
                        // SqlClient rejects a structured parameter whose SqlDataRecord enumeration
                        // yields no rows.
                        TypeName = $"NearDupe.DocIdList",
                        Value = docIds.Count == 0 ? null : list
                    }
                });
        }

        /// <inheritdoc />
        public void DeleteOrphanData()
        {
            // Deletes every fingerprint whose id no NearDupe.Document row references. Call it
            // after DeleteDocuments to remove the fingerprints those deletions left behind.
            _database.ExecuteNonQuery("DELETE FROM NearDupe.Fingerprint WHERE " +
                "id NOT IN (select fingerprintId FROM NearDupe.Document);");
        }
    }
}
