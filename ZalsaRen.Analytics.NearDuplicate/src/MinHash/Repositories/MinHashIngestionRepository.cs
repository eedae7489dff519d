/*
 * Stores incoming documents in NearDupe. CreateDocSet drops repeated DocIDs within the batch and
 * builds one table-valued record per remaining document, with an MD5 of its HashCode bytes. It
 * sends all of them in one call to the NearDupe.Insert_Documents procedure. The returned list
 * names the documents that were not simply inserted: those the procedure reports with a status
 * other than INSERT, plus ids repeated in the input.
 */
using System ;
using System.Collections.Generic ;
using System.Data;
using System.Data.SqlClient ;
using System.Linq ;
using IXVARO.Analytics.Common.Database ;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest ;
using ZalsaRen.Analytics.NearDuplicate.Project.Database ;
using System.Security.Cryptography ;
using Microsoft.SqlServer.Server;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    public class MinHashIngestionRepository : IIngestionRepository
    {
        private readonly IDatabase _database ;
        public MinHashIngestionRepository(IDatabase database)
        {
            _database = database ;
        }
        public IList<string> CreateDocSet(IList<IngestionRecord> documents)
        {
            // Collects ids seen more than once; being a set, an id repeated three times is
            // reported only once.
            var dupes = new HashSet<string>() ;
            var seen = new HashSet<string>() ;
            var ins = new List<SqlDataRecord>(documents.Count) ;
            foreach (var d in documents)
            {
                // The first occurrence of an id is the one sent; later records with the same DocID
                // are not sent at all.
                if (seen.Add(d.DocID))
                {
                    // An MD5 digest is 16 bytes, matching the Binary(16) hash column of the
                    // record.
                    var rec = SqlHelpers.ToSqlDataRecord(d.DocID,d.ByteCount,GetMd5Hash(d.HashCode),d.HashCode) ;
                    ins.Add(rec);
                }
                else
                {
                    dupes.Add(d.DocID) ;
                }
            }
            var inserts = InsertDocuments(ins) ;
            return inserts.Concat(dupes).ToList() ;
        }
        private static byte[] GetMd5Hash(byte[] input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(input) ;
            }
        }
        /// <summary>
        /// Rows come back as (status, docId), and only docIds whose status is not INSERT are kept.
        /// </summary>
        private IEnumerable<string> InsertDocuments(IEnumerable<SqlDataRecord> input)
        {
            var inserts = _database.ExecuteCollection<Tuple<string, string>>("NearDupe.Insert_Documents",
                                                      CommandType.StoredProcedure,
                                                      new SqlParameter("@input", SqlDbType.Structured)
                                                      {
                                                          TypeName = "NearDupe.IngestionRecord",
                                                          Value = input
                                                      })
                                   .Where(r => r.Item1 != "INSERT")
                                   .Select(r => r.Item2) ;
            return inserts ;
        }
        public IEnumerable<string> GetDocumentIds()
        {
            var res = _database.ExecuteCollection<string>("SELECT [docid] FROM [NearDupe].[Document]",
                                                  CommandType.Text);
            return res ;
        }
    }
}
