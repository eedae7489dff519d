/*
 * Persists parsed email documents for threading. Each public InsertDocument call writes one
 * document row, then the message and its chain of quoted messages, all inside one SQL transaction
 * on a new connection. For each message, the sender and body are resolved to ids first, because
 * the base message row references them. The message id that row returns then keys the to, cc, bcc
 * and attachment rows. Name and paragraph ids are kept in an in-memory cache shared across calls,
 * so repeated values skip the upsert procedures. A lock serializes inserts, and keys cached during
 * a write that throws are evicted so ids from a rolled-back write are not reused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using ZalsaRen.Analytics.EmailThreading.Data;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.Ingestion;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
    public class IngestionRepository : IIngestionRepository
    {
        /// <summary>
        /// Limit for both docid and parentid, checked before any database work starts.
        /// </summary>
        private const int MaxDocIdLength = 128;
        /// <summary>
        /// Limit applied by TrimIfNecessary to each name and address before deduplication;
        /// CreateNamesTable separately truncates to NameSet.MaxNameLength.
        /// </summary>
        private const int MaxNameLength = 256;
        private readonly IDatabase _database;
        /// <summary>
        /// Maps lowercased name-set strings and paragraph hash strings to database ids; it lives as
        /// long as this instance and is shared by every insert.
        /// </summary>
        private readonly MemoryCache _cache = new MemoryCache("EmailThreading.IngestionRepository");
        /// <summary>
        /// Serializes InsertDocument so that _pendingKeys belongs to exactly one write at a time.
        /// </summary>
        private readonly object _insertLock = new object();
        /// <summary>
        /// Shared by every cache entry; entries are only removed when the cache itself is disposed
        /// or when the document write that added them does not commit.
        /// </summary>
        private static readonly CacheItemPolicy Policy = new CacheItemPolicy { AbsoluteExpiration = ObjectCache.InfiniteAbsoluteExpiration };
        /// <summary>
        /// Keys cached while the current document is being written; null outside InsertDocument.
        /// </summary>
        private List<string> _pendingKeys;

        /// <summary>
        /// Creates a repository instance; a database instance is required.
        /// </summary>
        public IngestionRepository(IDatabase database)
        {
            if (database == null) throw new ArgumentNullException(nameof(database));
            _database = database;
        }

        /// <summary>
        /// Writes message-related data to physical storage.
        /// </summary>
        /// <param name="docid">Message docid.</param>
        /// <param name="parentid">Message parentid.</param>
        /// <param name="batch">Batch number.</param>
        /// <param name="fileHash">Hash of the original email file.</param>
        /// <param name="message">Threaded email.</param>
        public void InsertDocument(string docid, string parentid, int batch, string fileHash, Message message = null)
        {
            // A document with no parent is stored as its own parent, so the length check below
            // covers that value too. An empty string is not replaced here and is later written as
            // DBNull.
            parentid = parentid ?? docid;
            if (docid.Length > MaxDocIdLength) throw new ArgumentException($"Value cannot be more than {MaxDocIdLength} characters", nameof(docid));
            if (parentid.Length > MaxDocIdLength) throw new ArgumentException($"Value cannot be more than {MaxDocIdLength} characters", nameof(parentid));

            // Held for the whole transaction. Without it, a concurrent write could reset
            // _pendingKeys or read ids cached by another transaction before that transaction
            // commits.
            lock (_insertLock)
            {
                _pendingKeys = new List<string>();
                try
                {
                using (SqlConnection connection = _database.CreateConnection())
                {
                    // Disposing the transaction without reaching Commit rolls it back, which is
                    // the path taken when any step below throws.
                    using (var transaction = connection.BeginTransaction())
                    {
                        // The document row is written before its messages, inside the same
                        // transaction.
                        InsertDocument(connection, transaction, docid, parentid, batch, fileHash);
                        InsertMessage(connection, transaction, message);
                        transaction.Commit();
                    }
                }
                }
                catch
                {
                    // Removes only the ids this write added, because the rolled-back rows they
                    // point to no longer exist. Keys that were already present before the write
                    // stay, since AddToCache did not record them.
                    foreach (var key in _pendingKeys) _cache.Remove(key);
                    throw;
                }
                finally
                {
                    // Reset to null so that a later AddToCache call outside a write caches without
                    // tracking the key.
                    _pendingKeys = null;
                }
            }
        }

        /// <summary>
        /// MemoryCache.Add returns false when the key already exists, so the existing id is kept
        /// and the key is not tracked for eviction on rollback.
        /// </summary>
        private void AddToCache(string key, int id)
        {
            if (_cache.Add(key, id, Policy)) _pendingKeys?.Add(key);
        }

        private void InsertDocument(SqlConnection connection, SqlTransaction transaction, string docid, string parentid, int batch, string fileHash)
        {
            // Null or empty parentid and fileHash values are sent as DBNull rather than as an
            // empty string.
            var parameters = new[] { new SqlParameter("@docId", docid),
                                     new SqlParameter("@parentId", SqlDbType.NVarChar) { Value = !string.IsNullOrEmpty(parentid) ? parentid : (object)DBNull.Value },
                                     new SqlParameter("@batch", batch),
                                     new SqlParameter("@fileHash", SqlDbType.NVarChar) { Value = !string.IsNullOrEmpty(fileHash) ? fileHash : (object)DBNull.Value } };
            SqlDatabase.ExecuteNonQuery(connection, transaction, "Threading.Document_Insert", CommandType.StoredProcedure, parameters);
        }

        /// <summary>
        /// Walks the quotation chain from the outer message inward and numbers each message by
        /// quoteOrder: the top message is 0, the message it quotes is 1, and so on. A null message
        /// writes nothing.
        /// </summary>
        public void InsertMessage(SqlConnection connection, SqlTransaction transaction, Message message)
        {
            var order = 0;
            while (message != null)
            {
                WriteMessageToDatabase(message, order, connection, transaction);
                message = message.Quotation;
                order++;
            }
        }


        #region Registration
        /// <summary>
        /// Sender and body ids are resolved first because the base message row references them. The
        /// id that row returns is then needed by the recipient and attachment rows.
        /// </summary>
        private void WriteMessageToDatabase(Message msg, int quoteOrder, SqlConnection connection, SqlTransaction transaction)
        {
            int from = RegisterPerson(msg.From, connection, transaction);
            int body = RegisterParagraph(msg.Body, connection, transaction);
            int messageId = WriteBaseMessageDetailsToDatabase(msg, from, quoteOrder, body, connection, transaction);
            WriteToEntriesToDatabase(msg.To, messageId, connection, transaction);
            WriteCcEntriesToDatabase(msg.Cc, messageId, connection, transaction);
            WriteBccEntriesToDatabase(msg.Bcc, messageId, connection, transaction);
            WriteAttachmentsToDatabase(msg.Attachments, messageId, connection, transaction);
        }

        #region Person

        internal int RegisterPerson(NameSet aSet, SqlConnection connection, SqlTransaction transaction)
        {
            // A missing sender is registered as an empty name set, so the message still gets a
            // sender id.
            if (aSet == null) aSet = new NameSet(null, null);
            // One input set yields one id, and Single enforces exactly one.
            return RegisterPeople(new[] { aSet }, connection, transaction).Single();
        }

        internal IEnumerable<int> RegisterPeople(IEnumerable<NameSet> sets, SqlConnection connection, SqlTransaction transaction)
        {
            // Trimming happens before Distinct, so two sets that differ only past the length limit
            // merge into one.
            sets = sets.Select(TrimIfNecessary).Distinct();
            return GetOrInsertNames(sets, connection, transaction);
        }

        private static NameSet TrimIfNecessary(NameSet aSet)
        {
            // Returns the same instance when both parts fit. Otherwise it builds a new set: for
            // example, a 300-character address becomes its first 256 characters, while a short
            // name passes through unchanged.
            if ((aSet.Name == null || aSet.Name.Length <= MaxNameLength) &&
                (aSet.Address == null || aSet.Address.Length <= MaxNameLength))
                return aSet;

            return new NameSet(Trim(aSet.Name), Trim(aSet.Address));
        }

        /// <summary>
        /// Values shorter than the limit are returned as they are; a value of exactly 256
        /// characters yields an equal substring.
        /// </summary>
        private static string Trim(string value) => value == null || value.Length < MaxNameLength
            ? value
            : value.Substring(0, MaxNameLength);

        /// <summary>
        /// Returns a set of ids, so the result has no defined order and can be shorter than the
        /// input when several sets map to the same id.
        /// </summary>
        private IEnumerable<int> GetOrInsertNames(IEnumerable<NameSet> sets, SqlConnection connection, SqlTransaction transaction)
        {
            var namesToInsert = new List<NameSet>();
            var resultIdList = new HashSet<int>();

            foreach (var nameSet in sets)
            {
                // Keys are lowercased, so sets that differ only in letter case share one cached
                // id.
                string cacheKey = nameSet.ToString().ToLowerInvariant();
                var resultFromCache = _cache.Get(cacheKey);
                if (resultFromCache == null)
                    namesToInsert.Add(nameSet);
                else
                    resultIdList.Add((int)resultFromCache);
            }

            // When every set is already cached, no database call is made.
            if (namesToInsert.Count == 0) return resultIdList;

            var table = CreateNamesTable(namesToInsert);
            // All cache misses go to the upsert in one table-valued call. Each returned row is
            // cached under a key built from the name and address the procedure returned.
            foreach (var item in UpsertNames(table, connection, transaction).ToList())
            {
                AddToCache(item.Key.ToString().ToLowerInvariant(), item.Value);
                resultIdList.Add(item.Value);
            }
            return resultIdList;
        }

        private static DataTable CreateNamesTable(IEnumerable<NameSet> setList)
        {
            var table = new DataTable();
            table.Columns.AddRange(new[] { new DataColumn("name", typeof(string)), new DataColumn("address", typeof(string)) });
            foreach (var n in setList)
            {
                var dr = table.NewRow();

                // A second truncation to NameSet.MaxNameLength happens here, on top of
                // TrimIfNecessary.
                dr[0] = n.Name.Truncate(NameSet.MaxNameLength);
                dr[1] = n.Address.Truncate(NameSet.MaxNameLength);

                table.Rows.Add(dr);
            }
            return table;
        }

        private IEnumerable<KeyValuePair<NameSet, int>> UpsertNames(DataTable table, SqlConnection connection, SqlTransaction transaction)
        {
            // Result column 0 is the id, column 1 the name and column 2 the address; null values
            // are kept as null.
            var parser = new ResultParser<KeyValuePair<NameSet, int>>(r => new KeyValuePair<NameSet, int>(new NameSet(r.GetStringNullable(1), r.GetStringNullable(2)), r.GetInt32(0)));
            return SqlDatabase.ExecuteCollection(connection, transaction, "Threading.Name_Upsert", parser, CommandType.StoredProcedure,
                                                 new SqlParameter("@input", SqlDbType.Structured) { TypeName = "Threading.NamesInsertTable", Value = table });
        }
        #endregion

        #region Paragraph
        /// <summary>
        /// Paragraphs are cached by the string form of their hash, so identical bodies across
        /// messages and documents resolve to one id after the first upsert.
        /// </summary>
        internal int RegisterParagraph(Paragraph paragraph, SqlConnection connection, SqlTransaction transaction)
        {
            int paragraphId;
            if (!TryGetIdFromCache(paragraph, out paragraphId))
            {
                paragraphId = UpsertParagraph(CreateParagraphTable(paragraph), connection, transaction);
                // Cached under the same key that TryGetIdFromCache reads.
                AddToCache(paragraph.HashCode.ToString(), paragraphId);
            }

            return paragraphId;
        }

        private bool TryGetIdFromCache(Paragraph paragraph, out int result)
        {
            var key = paragraph.HashCode.ToString();
            var resultFromCache = _cache.Get(key);
            if (resultFromCache != null)
            {
                result = (int)resultFromCache;
                return true;
            }
            result = 0;
            return false;
        }

        private static DataTable CreateParagraphTable(Paragraph p)
        {
            var table = new DataTable();
            table.Columns.AddRange(new[] { new DataColumn("hash", typeof(System.Data.SqlTypes.SqlBinary)), new DataColumn("text") });

            var dr = table.NewRow();

            // The hash bytes and the cleaned text form the single row sent to the upsert.
            dr["hash"] = p.HashCode.Data;
            dr["text"] = p.CleanText;

            table.Rows.Add(dr);
            return table;
        }

        private int UpsertParagraph(DataTable table, SqlConnection connection, SqlTransaction transaction)
        {
            // The paragraph id is read from the first column of the first row returned.
            return SqlDatabase.ExecuteScalar(connection, transaction, "Threading.Paragraph_Upsert", r => r.GetInt32(0), CommandType.StoredProcedure,
                                             new SqlParameter("@input", SqlDbType.Structured) { TypeName = "Threading.ParagraphsInsertTable", Value = table });
        }
        #endregion
        #endregion


        #region Base message record
        private int WriteBaseMessageDetailsToDatabase(Message msg, int from, int quoteOrder, int body, SqlConnection connection, SqlTransaction transaction)
        {
            // Sent time is stored as DateTime ticks. The subject has its whitespace consolidated
            // before it is cut to 200 characters, and an empty conversation index is sent as
            // DBNull. The docId comes from the message itself, not from the InsertDocument
            // argument.
            return SqlDatabase.ExecuteScalar(connection, transaction, "Threading.Message_InsertBaseDetails", r => r.GetInt32(0), CommandType.StoredProcedure,
                new SqlParameter("@docId", msg.DocID),
                new SqlParameter("@quoteOrder", quoteOrder),
                new SqlParameter("@sent", msg.Sent.Ticks),
                new SqlParameter("@subject", msg.Subject.ConsolidateWhitespace().Truncate(200)),
                new SqlParameter("@from", from),
                new SqlParameter("@body", body),
                new SqlParameter("@conversationIndex", System.Data.SqlDbType.NVarChar) { Value = !string.IsNullOrEmpty(msg.ConversationIndex) ? msg.ConversationIndex : (object)System.DBNull.Value });
        }
        #endregion

        #region Recipient Lists

        private void WriteToEntriesToDatabase(IEnumerable<NameSet> names, int messageId, SqlConnection connection, SqlTransaction transaction)
        {
            WriteNameSetEntriesToDatabase(connection, transaction, "Threading.Message_to_Insert", names, messageId);
        }

        private void WriteCcEntriesToDatabase(IEnumerable<NameSet> names, int messageId, SqlConnection connection, SqlTransaction transaction)
        {
            WriteNameSetEntriesToDatabase(connection, transaction, "Threading.Message_cc_Insert", names, messageId);
        }

        private void WriteBccEntriesToDatabase(IEnumerable<NameSet> names, int messageId, SqlConnection connection, SqlTransaction transaction)
        {
            WriteNameSetEntriesToDatabase(connection, transaction, "Threading.Message_bcc_Insert", names, messageId);
        }

        /// <summary>
        /// Shared by the to, cc and bcc writers, which differ only in the procedure name.
        /// </summary>
        private void WriteNameSetEntriesToDatabase(SqlConnection connection, SqlTransaction transaction, string procedureName, IEnumerable<NameSet> names, int messageId)
        {
            var nameIds = RegisterPeople(names, connection, transaction).ToList();
            // Skips the procedure call when there are no recipients, for example an empty Bcc
            // list.
            if (nameIds.Count == 0) return;

            var table = CreateTable(nameIds, messageId);
            SqlDatabase.ExecuteNonQuery(connection, transaction, procedureName, CommandType.StoredProcedure,
                                                 new SqlParameter("@input", SqlDbType.Structured) { TypeName = "Threading.RecipientListInsertTable", Value = table });
        }

        /// <summary>
        /// Each row pairs the message id with one name id. RegisterPeople has already deduplicated
        /// the ids, so each pair appears once.
        /// </summary>
        private static DataTable CreateTable(IEnumerable<int> nameIds, int messageId)
        {
            var table = new DataTable();
            table.Columns.AddRange(new[] { new DataColumn("messageId"), new DataColumn("nameSet") });

            foreach (var nameId in nameIds)
            {
                var dr = table.NewRow();
                dr[0] = messageId;
                dr[1] = nameId;

                table.Rows.Add(dr);
            }
            return table;
        }
        #endregion

        #region Attachments
        private void WriteAttachmentsToDatabase(IEnumerable<string> attachments, int messageId, SqlConnection connection, SqlTransaction transaction)
        {
            // Null or empty attachment names are skipped. Each remaining name is written by a
            // separate procedure call within the same transaction.
            foreach (var attachment in attachments.Where(x => !string.IsNullOrEmpty(x)))
            {
                SqlDatabase.ExecuteNonQuery(connection, transaction, "Threading.Message_attachments_Insert", CommandType.StoredProcedure,
                                       new SqlParameter("@messageId", messageId),
                                       new SqlParameter("@attachment", attachment));
            }
        }
        #endregion
    }
}
