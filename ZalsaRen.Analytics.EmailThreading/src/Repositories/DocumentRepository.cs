using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
    /// <summary>
    /// The threading project's documents: the rows Threading.Document_Insert writes to
    /// [Threading].[Documents] (docId, parentId, batch, fileHash), read and deleted here with
    /// parameterised SQL.
    /// </summary>
    public class DocumentRepository : IDocumentRepository
    {
        private readonly IDatabase _database;

        public DocumentRepository(IDatabase database)
        {
            _database = database;
        }

        public void DeleteDocuments(IEnumerable<string> docIds)
        {
            foreach (var docId in docIds)
            {
                _database.ExecuteNonQuery("DELETE FROM [Threading].[Documents] WHERE [docId] = @docId",
                    CommandType.Text, new SqlParameter("@docId", docId));
            }
        }

        /// <summary>
        /// Each document as (docId, parentId); parentId is null for a top-level document.
        /// </summary>
        public IEnumerable<Tuple<string, string>> GetDocuments()
        {
            return _database.ExecuteCollection("SELECT [docId], [parentId] FROM [Threading].[Documents]",
                reader => Tuple.Create(Convert.ToString(reader["docId"]), reader["parentId"] == DBNull.Value ? null : Convert.ToString(reader["parentId"])),
                CommandType.Text);
        }

        public IEnumerable<string> GetAttachmentIds(string parentId)
        {
            return _database.ExecuteCollection<string>("SELECT [docId] FROM [Threading].[Documents] WHERE [parentId] = @parentId",
                CommandType.Text, new SqlParameter("@parentId", parentId));
        }

        public bool DocumentExists(string docId)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM [Threading].[Documents] WHERE [docId] = @docId",
                CommandType.Text, new SqlParameter("@docId", docId)) > 0;
        }

        public int CountDocuments()
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM [Threading].[Documents]", CommandType.Text);
        }
    }
}
