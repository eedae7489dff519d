/*
 * Runs deletion-side SQL through an injected IDatabase: it creates or drops one non-clustered
 * index on Polaris.Similars(hash2), and deletes documents by passing their DocIds as a
 * table-valued parameter to a stored procedure. Each string id becomes one SqlDataRecord built
 * from the shared single-column metadata. The index statements are guarded with IF (NOT) EXISTS,
 * so the methods can be called in any order and repeated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Server;
using IXVARO.Analytics.Common.Database;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    /// <summary>
    /// This class implements methods that interact with the 
    /// database that would delete one or more rows from the
    /// database.
    /// </summary>
    public class DeletionRepository : IDeletionRepository
    {
        /// <summary>
        /// The database
        /// </summary>
        private readonly IDatabase _database;

        /// <summary>
        /// Constructor sets the database
        /// </summary>
        /// <param name="database"></param>
        public DeletionRepository(IDatabase database)
        {
            // Failing here means a missing database surfaces at construction rather than at the
            // first query.
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            _database = database;
        }

        /// <summary>
        /// Creates a missing index in the database
        /// </summary>
        public void CreateSimilarsReverseIndex()
        {
            _database.ExecuteNonQuery(
                       @"IF NOT EXISTS (
  SELECT * FROM sys.indexes
  WHERE name = 'Index_Similars_Hash2'
  AND object_id = OBJECT_ID('Polaris.Similars')) CREATE NONCLUSTERED INDEX [Index_Similars_Hash2] ON [Polaris].[Similars] ([hash2]);", CommandType.Text);
        }

        public void DeleteDocuments(List<string> docIds)
        {
            // An empty list is sent as null because ADO.NET rejects an empty SqlDataRecord
            // sequence for a structured parameter; a null list throws NullReferenceException at
            // Count.
            _database.ExecuteNonQuery(
                "Polaris.Documents_Delete",
                CommandType.StoredProcedure,
                new SqlParameter("@input", SqlDbType.Structured)
                {
                    TypeName = "Polaris.DocIdList",
                    Value = docIds.Count == 0 ? null : docIds.Select(ToSqlDataRecord),
                });
        }

        /// <summary>
        /// Every call throws, and the Obsolete attribute makes callers get a compiler warning.
        /// </summary>
        [Obsolete("Not supported in Polaris deletion repository")]
        public void DeleteOrphanData()
        {
            throw new NotSupportedException("A sproc handles this in the Polaris version of the API.");
        }

        /// <summary>
        /// The single nvarchar(100) column matches the 100-character limit Document enforces on
        /// DocId.
        /// </summary>
        private static readonly SqlMetaData[] Metadata = new SqlMetaData[]
        {
            new SqlMetaData("docId", SqlDbType.NVarChar, 100)
        };

        private static SqlDataRecord ToSqlDataRecord(string id)
        {
            var result = new SqlDataRecord(Metadata);
            result.SetString(0, id);
            return result;
        }

        /// <summary>
        /// Removes a missing index in the database
        /// </summary>
        public void RemoveSimilarsReverseIndex()
        {
            // The EXISTS check makes dropping an already-absent index a no-op, mirroring
            // CreateSimilarsReverseIndex.
            _database.ExecuteNonQuery(
                       @"IF EXISTS (
  SELECT * FROM sys.indexes
  WHERE name = 'Index_Similars_Hash2'
  AND object_id = OBJECT_ID('Polaris.Similars')) DROP INDEX [Index_Similars_Hash2] ON [Polaris].[Similars];", CommandType.Text);
        }
    }
}
