/*
 * Answers similarity queries against the Polaris tables: which documents relate to a given one
 * through shared or similar hashes, whether any such relatives exist, and whether indexing work is
 * still pending. HasSimilarDocuments is built on GetSimilarDocuments, so both follow the same
 * matching rules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    internal class SimilarityRepository : ISimilarityRepository
    {
        private readonly IDatabase _database;

        public SimilarityRepository(IDatabase database)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            _database = database;
        }

        public IEnumerable<SimilarityRecord> GetSimilarDocuments(string id)
        {
            // Looks up the document's hash and takes every Similars pair on either side of it that
            // has a family score, returning those documents with that score. It then adds every
            // document sharing the exact hash at a score of 100. Scores of 100 coming from
            // Similars are lowered to 99, so that 100 marks only identical hashes. An unknown id
            // leaves @hashId NULL, which matches no rows, so the result is empty.
            return _database.ExecuteCollection<SimilarityRecord>(
                "DECLARE @hashId INT = " +
                "(   SELECT [HashId] FROM [Polaris].[Documents] " +
                "   WHERE [DocId] = @id );" +
                "WITH [similarHashes] ([hash], [score]) AS" +
                "(" +
                "  SELECT [Hash2], [FamilyScore] " +
                "  FROM [Polaris].[Similars] " +
                "  WHERE [Hash1] = @hashId AND [FamilyScore] IS NOT NULL" +
                "  UNION ALL" +
                "  SELECT [Hash1], [FamilyScore]" +
                "  FROM [Polaris].[Similars]" +
                "  WHERE [Hash2] = @hashId AND [FamilyScore] IS NOT NULL" +
                ")" +
                "SELECT d.[DocId] AS id, " +
                "    CASE WHEN h.[score] = 100 THEN 99 " +
                "    ELSE h.[score] END AS score" +
                " FROM [similarHashes] h JOIN [Polaris].[Documents] d" +
                "  ON h.[hash] = d.[HashId]" +
                " UNION ALL" +
                " SELECT [DocId] AS id, 100 FROM [Polaris].[Documents] WHERE [HashId] = @hashId;",
                CommandType.Text,
                new SqlParameter("@id", id)
            );
        }

        public bool HasSimilarDocuments(string id)
        {
            // The requested document appears in its own result at 100, so more than one row means
            // at least one other document.
            return GetSimilarDocuments(id).Count() > 1;
        }

        public bool GetIsUpToDate()
        {
            // The query yields 1 only when no work unit has a Status below 2.
            var numUnitsWorkInProgress = _database.ExecuteScalar(
                "IF EXISTS (SELECT * FROM [Polaris].[WorkUnits] WHERE [Status] < 2)" +
                "  SELECT 0 ELSE" +
                "  SELECT 1",
                reader => reader.GetInt32(0)
            );

            return numUnitsWorkInProgress == 1;
        }

        public IEnumerable<SimilarFingerprintRecord> GetSimilars(int fingerprintId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<KeyValuePair<int, IList<SimilarFingerprintRecord>>> GetSimilars(IList<int> fingerprintId)
        {
            throw new NotSupportedException();
        }
    }
}
