/*
 * Stores and reads near-duplicate grouping results in SQL Server through an injected IDatabase.
 * Lookups between document ids and fingerprint ids send their keys in chunks of BatchSize as
 * table-valued parameters and merge the returned rows into one dictionary. A result set is created
 * by name, and its id then scopes the cluster assignments written by BulkSetCluster, the family
 * assignments written by BulkSetFamily, and the reads of clusters, families and per-document
 * results. BulkSetFamily only updates existing Grouping rows, so its records take effect only for
 * fingerprints that BulkSetCluster has already inserted for that result set.
 */
using IXVARO.Analytics.Common.Database;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IXVARO.Analytics.Common.ExtensionMethods;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    public class MinHashGroupRepository : IMinHashGroupRepository
    {
        private readonly IDatabase _database;

        /// <summary>
        /// Number of keys sent per query by the two lookup methods; it starts at 100 from the field
        /// initialiser at the end of the class.
        /// </summary>
        public int BatchSize
        {
            get
            {
                return this._batchSize;
            }
            set
            {
                // Zero or negative sizes are rejected because chunking needs at least one key per
                // batch.
                if (value <= 0)
                {
                    throw new ArgumentException("Batch size cannot be less than 1", "value");
                }
                this._batchSize = value;
            }
        }

        public MinHashGroupRepository(IDatabase database)
        {
            if (database == null) { throw new ArgumentNullException("database"); }
            _database = database;
        }

        /// <summary>
        /// Maps each document id to its fingerprint id. Document ids with no row in
        /// NearDupe.Document are left out of the result, and the input is not de-duplicated before
        /// batching.
        /// </summary>
        public IDictionary<string, int> GetFingerprintIdsForDocuments(IEnumerable<string> docIds)
        {
            Func<IEnumerable<string>, IEnumerable<KeyValuePair<string, int>>> query =
                (batch) =>
                _database.ExecuteCollection("SELECT [docid], [fingerprintid] FROM [NearDupe].[Document] WHERE [docid] IN (SELECT * FROM @input)",
                                                new ResultParser<KeyValuePair<string, int>>((r) => new KeyValuePair<string, int>(r.GetString(0), r.GetInt32(1))),
                                                CommandType.Text,
                                                new SqlParameter("@input", SqlDbType.Structured)
                                                    { TypeName = "NearDupe.DocIdList", Value = batch.Select(SqlHelpers.ToSqlDataRecord) });
            // Batch splits the ids into chunks, so a BatchSize of 100 with 250 ids gives three
            // queries of 100, 100 and 50 rows. Empty chunks are skipped, SelectMany flattens the
            // pairs, and ToDictionary runs every query before the method returns.
            return docIds.Batch(this.BatchSize)
                        .Where(batch => batch.Any())
                        .SelectMany(
                            batch => query(batch),
                            (batch, pair) => pair)
                        .ToDictionary();
        }
        /// <summary>
        /// The result is keyed by document id and holds fingerprint ids as values, so one
        /// fingerprint shared by three documents yields three entries.
        /// </summary>
        public IDictionary<string, int> GetDocumentIdsForFingerprints(IEnumerable<int> fingerprints)
        {
            Func<IEnumerable<int>, IEnumerable<KeyValuePair<string, int>>> query =
                (batch) =>
                _database.ExecuteCollection("SELECT [docid], [fingerprintid] FROM [NearDupe].[Document] WHERE [fingerprintid] IN (SELECT * FROM @input)",
                                                new ResultParser<KeyValuePair<string, int>>((r) => new KeyValuePair<string, int>(r.GetString(0), r.GetInt32(1))),
                                                CommandType.Text,
                                                new SqlParameter("@input", SqlDbType.Structured)
                                                    { TypeName = "NearDupe.IntegerList", Value = batch.Select(SqlHelpers.ToSqlDataRecord) });
            // Distinct stops a repeated fingerprint from being sent in more than one batch, which
            // would return the same document rows twice.
            return fingerprints.Distinct()
                        .Batch(this.BatchSize)
                        .Where(batch => batch.Any())
                        .SelectMany(
                            batch => query(batch),
                            (batch, pair) => pair)
                        .ToDictionary();
        }

        /// <summary>
        /// Upserts cluster assignments for one result set. Each fingerprint/master pair becomes a
        /// table-parameter row. MERGE matches on result set and fingerprint, updates clusterMaster
        /// where a row exists and inserts one where it does not.
        /// </summary>
        public void BulkSetCluster(int resultSet, IEnumerable<KeyValuePair<int, int>> assignments)
        {
            var records = assignments.Select(SqlHelpers.ToSqlDataRecord).ToList();
            // The list is built once so its count can be checked; an empty input returns without a
            // database call.
            if (records.Count == 0) { return; }
            _database.ExecuteNonQuery(@"
                SET NOCOUNT ON;
                MERGE INTO [NearDupe].[Grouping] AS g
                USING @assignments as a
                ON g.resultSet = @resultSet AND g.fingerprint = a.fingerprint
                WHEN MATCHED THEN UPDATE 
                    SET g.[clusterMaster] = a.[master]
                WHEN NOT MATCHED THEN
	                INSERT ([resultSet], [fingerprint], [clusterMaster])
	                VALUES (@resultSet, a.fingerprint, a.[master]);",
                CommandType.Text,
                new SqlParameter("@resultSet", resultSet),
                new SqlParameter("@assignments", SqlDbType.Structured)
                    { TypeName = "NearDupe.ClusterAssignment", Value = records });
        }

        /// <summary>
        /// Inserts a named result set and returns the id generated by the database, read back
        /// through OUTPUT INSERTED.
        /// </summary>
        public int CreateResultSet(string name)
        {
            try
            {
                return this._database.ExecuteScalar(@"INSERT INTO [NearDupe].[ResultSet] ([name])
                                                OUTPUT INSERTED.[id]
                                                VALUES (@name)",
                            new ResultParser<int>((r) => r.GetInt32(0)),
                            CommandType.Text,
                            new SqlParameter("@name", name));
            }
            catch (SqlException ex)
            {
                // A primary key violation is turned into DuplicateNameException with the name in
                // the message. Any other SqlException is rethrown with throw, which keeps its
                // stack trace.
                if (SqlExceptionHelper.Interpret(ex) == IXVARO.Analytics.Common.Database.SqlError.PrimaryKeyViolation)
                {
                    throw new DuplicateNameException(
                        "Result set name (" + name + ") is already in use.", ex);
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// A null scalar means no result set has this name; result is then set to -1 and false is
        /// returned.
        /// </summary>
        public bool TryGetResultSetId(string name, out int result)
        {
            var ret = this._database.ExecuteScalar<int?>("SELECT id FROM NearDupe.ResultSet WHERE [name] = @name",
                                            CommandType.Text,
                                            new SqlParameter("@name", name));

            if (ret != null)
            {
                result = ret.Value;
                return true;
            }

            result = -1;
            return false;
        }
        public string GetNotesForResultSet(int id)
        {
            return _database.ExecuteScalar<string>("SELECT [notes] FROM [NearDupe].[ResultSet] WHERE [id] = @id",
                                    CommandType.Text,
                                    new SqlParameter("@id", id));
        }
        /// <summary>
        /// An id that matches no row updates nothing and raises no error.
        /// </summary>
        public void SetNotesForResultSet(int id, string value)
        {
            _database.ExecuteNonQuery("UPDATE [NearDupe].[ResultSet] SET [notes] = @value WHERE [id] = @id",
                                        CommandType.Text,
                                        new SqlParameter("@id", id),
                                        new SqlParameter("@value", value));
        }

        public IEnumerable<KeyValuePair<string, GroupingInfo>> GetDocumentLevelResults(int resultSet, IEnumerable<string> docIds = null)
        {
            var parameters = new List<SqlParameter>() 
            {
                new SqlParameter("resultSet", resultSet)
            };
            string query;
            if(docIds == null)
            {
                query = string.Format(@"
                    SELECT	d.docId AS docId, 
		                    g.clusterMaster AS [clusterMaster], 
		                    g.familyMasterDoc AS [familyMaster], g.[similarity] 
                    FROM NearDupe.[Grouping] g
                    JOIN NearDupe.Document d
	                    ON d.fingerprintId = g.fingerprint
                    {0}
                    WHERE g.resultSet = @resultSet
                      AND g.familyMaster IS NOT NULL", string.Empty);
            }
            else
            {
                // An empty list returns an empty sequence straight away, with no query sent.
                if(!docIds.Any())
                {
                    return Enumerable.Empty<KeyValuePair<string, GroupingInfo>>();
                }
                query = string.Format(@"
                    SELECT	d.docId AS docId, 
		                    g.clusterMaster AS [clusterMaster], 
		                    g.familyMasterDoc AS [familyMaster], g.[similarity] 
                    FROM NearDupe.[Grouping] g
                    JOIN NearDupe.Document d
	                    ON d.fingerprintId = g.fingerprint
                    {0}
                    WHERE g.resultSet = @resultSet
                      AND g.familyMaster IS NOT NULL", "JOIN @docList i ON i.docId = d.docId");
            parameters.Add(new SqlParameter("@docList", SqlDbType.Structured) { TypeName = "NearDupe.DocIdList", Value = docIds.Select(SqlHelpers.ToSqlDataRecord) });
            }
            // Tuple items follow the column order: docId, clusterMaster, familyMasterDoc and
            // similarity. The family master passed to GroupingInfo is therefore a document id, not
            // a fingerprint id.
            return from r in _database.ExecuteCollection<Tuple<string, int, string, float>>(query, CommandType.Text, parameters.ToArray())
                   let docId = r.Item1
                   let clusterMaster = r.Item2
                   let familyMaster = r.Item3
                   let similarity = r.Item4
                   let groupInfo = new GroupingInfo(clusterMaster, familyMaster, similarity)
                   select new KeyValuePair<string, GroupingInfo>(docId, groupInfo);

        }

        /// <summary>
        /// Cluster ids are the distinct clusterMaster values stored for the result set.
        /// </summary>
        public IList<int> GetClusterIds(int resultSet)
        {
            return _database.ExecuteCollection<int>("SELECT DISTINCT clusterMaster FROM NearDupe.Grouping WHERE resultSet = @resultSet",
                                                    CommandType.Text,
                                                    new SqlParameter("@resultSet", resultSet));
        }

        /// <summary>
        /// Lists every fingerprint assigned to the given cluster master within one result set.
        /// </summary>
        public IList<int> GetFingerprintsForCluster(int resultSet, int clusterId)
        {
            return _database.ExecuteCollection<int>("SELECT fingerprint FROM NearDupe.Grouping WHERE resultSet = @resultSet   AND clusterMaster = @clusterMaster",
                                                    CommandType.Text,
                                                    new SqlParameter("@resultSet", resultSet),
                                                    new SqlParameter("@clusterMaster", clusterId));
        }

        /// <summary>
        /// Writes family data onto existing Grouping rows. For each record, the row of the similar
        /// fingerprint gets familyMaster set to the original fingerprint, the similarity value, and
        /// familyMasterDoc set to the smallest docId among documents with the original fingerprint.
        /// For example, if original fingerprint 7 has documents B12 and A03, familyMasterDoc
        /// becomes A03. A record is skipped when its original fingerprint has no document row or
        /// its similar fingerprint has no Grouping row in the result set.
        /// </summary>
        public void BulkSetFamily(int resultSet, IEnumerable<SimilarFingerprintRecord> batch)
        {
            var records = batch.Select(SqlHelpers.ToSqlDataRecord).ToList();
            // Empty input returns without a database call.
            if (records.Count == 0) { return; }
            var parameters = new SqlParameter[]
            {
                new SqlParameter("@resultSet", resultSet),
                new SqlParameter("@input", SqlDbType.Structured) { TypeName = "NearDupe.SimilarityRecord", Value = records }
            };
            _database.ExecuteNonQuery(@"
                WITH masters (fingerprint, docid)
                AS (
	                SELECT fingerprintId, min(docId)
	                FROM [NearDupe].[Document]
	                WHERE fingerprintId IN (SELECT original FROM @input)
	                GROUP BY fingerprintId
                )
                UPDATE [NearDupe].[Grouping]
                SET familyMaster = i.original, familyMasterDoc = m.docid, similarity = i.similarity
                FROM [NearDupe].[Grouping] g
                JOIN @input i ON g.fingerprint = i.similar
                JOIN masters m ON i.original = m.fingerprint
                WHERE resultSet = @resultSet;",
            CommandType.Text,
            parameters);
        }

        /// <summary>
        /// Finds the fingerprint's Grouping row, then returns every row in the same result set that
        /// shares its familyMaster, the row itself included. isMaster is true for the row whose
        /// fingerprint equals familyMaster. If the fingerprint's familyMaster is NULL, the equality
        /// join matches nothing and the list is empty.
        /// </summary>
        public IList<FamilyMember> GetFamilyForDocument(int resultSet, int fingerprintId)
        {
            return _database.ExecuteCollection<FamilyMember>(@"
                SELECT fam.fingerprint AS fingerprintId, 
	                CAST (CASE WHEN fam.fingerprint = fam.familyMaster THEN 1 ELSE 0 END AS BIT) AS isMaster,
                    fam.similarity
                FROM [NearDupe].[Grouping] base
                JOIN [NearDupe].[Grouping] fam
	                ON fam.familyMaster = base.familyMaster
                WHERE base.[resultSet] = @resultSet
                AND fam.resultSet = @resultSet
                AND base.[fingerprint] = @fingerprint",
                CommandType.Text,
                new SqlParameter("@resultSet", resultSet),
                new SqlParameter("@fingerprint", fingerprintId));
        }


        /// <summary>
        /// Backing field for BatchSize; the value 100 here bypasses the setter's check.
        /// </summary>
        private int _batchSize = 100;
    }
}
