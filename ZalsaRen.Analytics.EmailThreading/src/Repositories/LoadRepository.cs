/*
 * Manages the lifetime of a load, which is stored as a batch. CreateLoad registers the batch and
 * returns its id, which CompleteLoad takes as its argument. CompleteLoad marks the batch finished
 * and then has the database rebuild a fixed list of indexes on the threading tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.EmailThreading.Processing.Ingestion;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
    public class LoadRepository : ILoadRepository
    {
        /// <summary>
        /// Load names longer than this are rejected before anything reaches the database.
        /// </summary>
        private const int MaxLoadNameLength = 128;

        private readonly IDatabase _database;

        /// <summary>
        /// Creates a repository instance; a database instance is required.
        /// </summary>
        public LoadRepository(IDatabase database)
        {
            if (database == null) throw new ArgumentNullException(nameof(database));
            _database = database;
        }

        /// <summary>
        /// Constructs base-data in the database for storing
        /// ingested emails and returns the id extracted from
        /// the resulting row.
        /// </summary>
        public int CreateLoad(string loadName)
        {
            if (loadName.Length > MaxLoadNameLength) throw new ArgumentException($"Value cannot be longer than {MaxLoadNameLength} characters", nameof(loadName));

            // The procedure's scalar result is returned as the new batch id.
            return _database.ExecuteScalar<int>("Threading.Batch_Create", CommandType.StoredProcedure, new SqlParameter("@name", loadName));
        }

        public void CompleteLoad(int loadId)
        {
            // The batch is marked complete before any index is rebuilt.
            _database.ExecuteNonQuery("Threading.Batch_Complete", CommandType.StoredProcedure, new SqlParameter("@id", loadId));

            // Each pair names a table and one of its indexes, covering the paragraph, name,
            // message, document, to and cc tables.
            var indexesToReset = new[]
            {
                new[] {"paragraphs", "unique_paragraphs_hash"},
                new[] {"names", "uq__names__address_name"},

                new[] {"messages", "index_messages_quoteorder_subject"},
                new[] {"messages", "index_messages_docid_subject"},
                new[] {"messages", "index_messages_sent"},

                new[] {"names", "pk__names__id"},
                new[] {"document", "pk__documents__docid"},
                new[] {"messages_cc", "pk__messages_cc__messageid_nameset"},
                new[] {"messages_to", "pk__messages_to__messageid_nameset"},

                new[] {"document", "index_document_parent_id"}
            };
            _database.RebuildIndexes(indexesToReset);
        }
    }
}
