/*
 * Reads and writes the similarity index kept in the NearDupe Document and Fingerprint tables
 * through IDatabase. Each fingerprint row holds a similars blob of packed (id, score) pairs, which
 * SqlHelpers.BinaryDecode unpacks and InsertResults writes back while marking the row
 * indexUpToDate. Documents map to fingerprints. Document-level similarity therefore goes from a
 * docId to its fingerprint, decodes that fingerprint's similars, and then lists every document
 * sharing any of those fingerprints. The remaining methods expose the indexUpToDate flag and text
 * sizes that an indexing pass can work from.
 */
using System ;
using System.Collections.Generic ;
using System.Data;
using System.Data.SqlClient;
using System.Linq ;
using IXVARO.Analytics.Common.Database ;
using ZalsaRen.Analytics.NearDuplicate.Project.Database ;
using ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash ;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    public class MinHashIndexingRepository : IMinHashIndexingRepository, ISimilarityRepository
    {
        private readonly IDatabase _database ;
        public MinHashIndexingRepository(IDatabase database)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database)) ;
            _database = database ;
        }
        /// <summary>
        /// Returns each document on docId's fingerprint or on one of its recorded similar
        /// fingerprints, paired with that fingerprint's score. Documents on the same fingerprint,
        /// docId itself included, score 1. An unknown docId gives an empty sequence.
        /// </summary>
        public IEnumerable<SimilarityRecord> GetSimilarDocuments(string docId)
        {
            // SingleOrDefault throws if more than one row matches the docId.
            var record = _database.ExecuteCollection<Tuple<int, byte[]>>("SELECT fingerprintId, similars FROM NearDupe.Document JOIN NearDupe.Fingerprint on fingerprintId = id WHERE docid = @docid",
                                         CommandType.Text,
                                         new SqlParameter("@docid", docId))
                      .SingleOrDefault() ;
            if (record == null)
                return Enumerable.Empty<SimilarityRecord>() ;

            var fingerprintId = record.Item1 ;
            var raw = record.Item2 ?? new byte[0] ;

            var scores = SqlHelpers.BinaryDecode(fingerprintId, raw)
                                    .ToDictionary(x => x.SimilarId) ;

            // Adding the document's own fingerprint with score 1 brings in exact duplicates and
            // the document itself. Add throws if the blob already lists this fingerprint, as
            // ToDictionary does for a repeated SimilarId.
            scores.Add(fingerprintId, new SimilarFingerprintRecord(fingerprintId, fingerprintId, 1)) ;

            // Every row's fingerprintId is one of the keys sent to the query, so the scores lookup
            // finds it.
            var cids = GetDocumentRecordsForFingerprints(scores.Keys)
                      .Select(d => new {d, did = d.Item1})
                      .Select(a => new {a, similarity = scores[a.d.Item2]})
                      .Select(a => new SimilarityRecord(a.a.did, a.similarity.Score)) ;

            return cids ;
        }
        /// <summary>
        /// A NULL similars column, or no row at all, decodes to an empty sequence because
        /// BinaryDecode stops on null.
        /// </summary>
        public IEnumerable<SimilarFingerprintRecord> GetSimilars(int fingerprintId)
        {
            var rawSims = _database.ExecuteScalar<byte[]>("SELECT similars FROM NearDupe.Fingerprint WHERE id = @id",
                                                          r => r.IsDBNull(0) ? null : (byte[]) r[0],
                                                          CommandType.Text,
                                                          new SqlParameter("@id", fingerprintId)) ;

            return SqlHelpers.BinaryDecode(fingerprintId, rawSims) ;
        }
        /// <summary>
        /// Batch form of GetSimilars. It sends the ids as a NearDupe.IntegerList table-valued
        /// parameter and yields one pair per fingerprint row found, so ids without a row are
        /// absent. Each blob is decoded into a list.
        /// </summary>
        public IEnumerable<KeyValuePair<int, IList<SimilarFingerprintRecord>>> GetSimilars(IList<int> fingerprints)
        {
            var res = _database.ExecuteCollection("SELECT id, similars FROM NearDupe.Fingerprint WHERE id IN (SELECT value FROM @input)",
                                       r => new Tuple<int, byte[]>(r.GetInt32(0), r.IsDBNull(1) ? null : (byte[])r[1]),
                                       CommandType.Text,
                                       new SqlParameter("@input", SqlDbType.Structured)
                                       {
                                           TypeName = "NearDupe.IntegerList",
                                           Value    = fingerprints.Select(SqlHelpers.ToSqlDataRecord)
                                       })
                               .Select(x => new KeyValuePair<int, IList<SimilarFingerprintRecord>>(x.Item1,
                                                                                                   SqlHelpers.BinaryDecode(x.Item1,x.Item2).ToList())) ;

            return res ;
        }
        /// <summary>
        /// Distinct sends each fingerprint id once. Every document on one of those fingerprints
        /// comes back as (docId, fingerprintId).
        /// </summary>
        private IEnumerable<Tuple<string, int>> GetDocumentRecordsForFingerprints(IEnumerable<int> fingerprintIds)
        {
            var p = new SqlParameter("@input", SqlDbType.Structured)
                    {
                        TypeName = "NearDupe.IntegerList",
                        Value    = fingerprintIds.Distinct().Select(SqlHelpers.ToSqlDataRecord)
                    } ;
            var cids = _database.ExecuteCollection("SELECT docId, fingerprintId FROM NearDupe.Document WHERE fingerprintId IN (  SELECT value FROM @input );",
                                                   reader => Tuple.Create(reader.GetString(0), reader.GetInt32(1)),
                                                   CommandType.Text,
                                                   p) ;

            return cids ;
        }
        public bool HasSimilarDocuments(string id)
        {
            var cnt = _database.ExecuteScalar(
                "DECLARE @fingerprintId INT =     (SELECT fingerprintId FROM NearDupe.Document WHERE docId = @docId);" +
                "SELECT SUM(tally) FROM (" +
                "     SELECT tally = CASE WHEN similars IS NULL THEN 0                    ELSE DATALENGTH(similars) END     FROM NearDupe.Fingerprint f" +
                "     WHERE id = @fingerprintid" +
                "    UNION ALL" +
                "    SELECT COUNT(*) - 1     FROM NearDupe.Document     WHERE fingerprintId = @fingerprintId ) AS q",
                r => r.GetInt64(0),
                CommandType.Text,
                new SqlParameter("@docid", id)) ;

            var hasSimilarDocs = cnt > 0 ;
            return hasSimilarDocs ;
        }
        /// <summary>
        /// True only when no fingerprint row has indexUpToDate = 0, including when the table is
        /// empty.
        /// </summary>
        public bool GetIsUpToDate()
        {
            var hasdocs = _database.ExecuteScalar<int>("SELECT CASE WHEN EXISTS (    SELECT * FROM NearDupe.Fingerprint WHERE indexUpToDate = 0) THEN 0 ELSE 1 END",
                                                       r => r.GetInt32(0),
                                                       CommandType.Text) ;

            return hasdocs == 1 ;
        }
        /// <summary>
        /// Writes each result's encoded similars onto its fingerprint row and marks that row up to
        /// date; rows not named in results are left as they are.
        /// </summary>
        public void InsertResults(IEnumerable<ComparisonResult> results)
        {
            var input = results.Select(SqlHelpers.ToSqlDataRecord).ToList() ;

            // A structured parameter cannot be given an empty record sequence, so an empty list
            // becomes null, which sends an empty table and the UPDATE touches no rows.
            if (!input.Any())
                input = null ;

            var p = new SqlParameter("@input", SqlDbType.Structured)
                    {
                        TypeName = "NearDupe.ComparisonResultList",
                        Value    = input,
                    };

            _database.ExecuteNonQuery("UPDATE NearDupe.Fingerprint SET indexUpToDate = 1, lastActivity = GETDATE(), similars = i.similars FROM NearDupe.Fingerprint f INNER JOIN @input i ON f.id = i.id;", CommandType.Text, p) ;
        }
        /// <summary>
        /// Both size bounds are inclusive.
        /// </summary>
        public IList<FingerprintRecord> GetFingerprintsInSizeRange(int minSize,int maxSize)
        {
            var cids = _database.ExecuteCollection<FingerprintRecord>("SELECT id, [textSize], fingerprint, indexUpToDate FROM NearDupe.Fingerprint WHERE [textSize] >= @min AND [textSize] <= @max",
                                                                      CommandType.Text,
                                                                      new SqlParameter("@min", minSize),new SqlParameter("@max",maxSize)) ;
            return cids ;
        }
        /// <summary>
        /// Marks every fingerprint as unindexed, so GetIsUpToDate returns false until InsertResults
        /// has covered all of them again.
        /// </summary>
        public void ResetIndexing()
        {
            _database.ExecuteNonQuery("UPDATE NearDupe.Fingerprint SET indexUpToDate = 0", CommandType.Text) ;
        }
        /// <summary>
        /// Each text size appears once, however many unindexed fingerprints have it.
        /// </summary>
        public IEnumerable<int> GetUnindexedFingerprintSizes()
        {
            var minHash = _database.ExecuteCollection<int>("SELECT DISTINCT [TextSize] FROM NearDupe.Fingerprint WHERE indexUpToDate = 0",CommandType.Text) ;
            return minHash ;
        }
    }
}
