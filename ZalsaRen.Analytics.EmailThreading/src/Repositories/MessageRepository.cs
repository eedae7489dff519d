/*
 * Reads and writes email-threading data in SQL Server through an injected IDatabase, using stored
 * procedures, inline SQL and table-valued parameters. Loading a message by docid runs separate
 * queries for recipients, attachments, base rows and attachment hashes, then links the base rows
 * into chains of quoted messages and keeps the chain that ends at a top-level row. Export data
 * comes from one call that returns several result sets, read in a fixed order, with conversant
 * names condensed. Group id updates are bucketed by group and sent as one procedure call per
 * group. Other methods count messages, page through subject sets with an output cursor and manage
 * a group id snapshot table and an index rebuild around deduplication.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating;
using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;
using Microsoft.SqlServer.Server;

namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
    public class MessageRepository : IMessageRepository
    {
        /// <summary>
        /// Every method reads and writes through this; it is set once in the constructor and never
        /// null afterwards.
        /// </summary>
        private readonly IDatabase _database;

        public MessageRepository(IDatabase database)
        {
            // Rejects null here so later calls never fail with a null reference on _database.
            if (database == null)
                throw new ArgumentNullException("database");
            _database = database;
        }

        public IList<Message> GetDistinctMessagesForSubject(string subject)
        {
            // The procedure returns docids; each one is loaded in full by GetMessage(string), so
            // every subject row costs several more round trips.
            return _database.ExecuteCollection<string>(
                                 "Threading.Message_GetDistinct_BySubject",
                                 CommandType.StoredProcedure,
                                 new SqlParameter("@subject", subject))
                .Select(GetMessage)
                .ToList();
        }

        public IList<Message> GetMessagesForSubject(string subject)
        {
            return _database.ExecuteCollection<string>(
                                 "Threading.Message_GetAll_BySubject",
                                 CommandType.StoredProcedure,
                                 new SqlParameter("@subject", subject))
                .Select(GetMessage)
                .ToList();
        }

        public MessageHeaderInfo GetExportDataForMessage(string docId)
        {
            // ReadExportData is handed the reader and consumes all of the procedure's result sets
            // itself.
            return _database.ExecuteScalar(
                                "Threading.Message_GetExportData",
                                ReadExportData,
                                CommandType.StoredProcedure,
                                new SqlParameter("@docId", docId));
        }

        /// <summary>
        /// The result sets must come in this order: header row, To, Cc, Bcc, attachments,
        /// conversants. Each NextResult call moves to the next set, so reordering the reads would
        /// mix up the lists.
        /// </summary>
        private static MessageHeaderInfo ReadExportData(DbDataReader reader)
        {
            // load the header data
            var index = reader.GetInt32(0);
            // The sent time is stored as a tick count, for example 630822816000000000 ticks is
            // midnight on 1 January 2000.
            var sent = new DateTime(reader.GetInt64(1));
            var subject = reader.GetString(2);
            var from = new NameSet(reader.GetStringNullable(3), reader.GetStringNullable(4));

            reader.NextResult();
            var to = ReadToList(reader);
            reader.NextResult();
            var cc = ReadCcList(reader);
            reader.NextResult();
            var bcc = ReadBccList(reader);
            reader.NextResult();
            var attachments = ReadAttachmentList(reader);
            reader.NextResult();
            // Conversants are condensed so that a bare name is dropped when a fuller entry with
            // the same name is already kept.
            var conversants = CondenseNames(ReadConversantList(reader));

            return new MessageHeaderInfo(
                index,
                sent,
                subject,
                from,
                to,
                cc,
                bcc,
                attachments,
                conversants);
        }

        private static IEnumerable<NameSet> CondenseNames(IEnumerable<NameSet> names)
        {
            // Address counts 2 and name 1, so address plus name scores 3, address only 2, name
            // only 1, and neither 0.
            Func<NameSet, int> scoreName =
                name =>
                {
                    var score = 0;
                    if (!string.IsNullOrEmpty(name.Address))
                        score += 2;
                    if (!string.IsNullOrEmpty(name.Name))
                        score += 1;
                    return score;
                };

            // Names compare case-insensitively; a new entry matches a kept one with the same name
            // if it has no address or the same address. string.Compare treats two nulls as equal,
            // so two nameless entries with the same address also match.
            Func<NameSet, NameSet, bool> isMatch =
                (oldName, newName) =>
                {
                    if (string.Compare(oldName.Name, newName.Name,
                                   StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return string.IsNullOrEmpty(newName.Address) ||
                               string.Compare(oldName.Address, newName.Address,
                                              StringComparison.InvariantCultureIgnoreCase) == 0;
                    }
                    return false;
                };

            // Higher scores come first, so fuller entries are kept before the bare ones that would
            // match them. OrderByDescending is stable, so equal scores keep the incoming order.
            var sorted = names
                .Select(n => new { n, score = scoreName(n) })
                .OrderByDescending(a => a.score)
                .Select(a => a.n);
            var results = new HashSet<NameSet>();

            // Example: ("Ann", "a@x") scores 3 and is kept; ("ann", null) then matches it and is
            // dropped; ("Ann", "b@x") has a different address and is kept.
            foreach (var newName in sorted)
            {
                // Each candidate is tested against every kept entry, so the cost grows with the
                // square of the list length.
                if (results.Where(x => isMatch(x, newName)).Any() == false)
                {
                    results.Add(newName);
                }
            }

            return results;
        }

        private static IEnumerable<NameSet> ReadConversantList(DbDataReader reader)
        {
            // The HashSet drops rows that NameSet's own equality treats as equal before the list
            // is sorted.
            var results = new HashSet<NameSet>();

            while (reader.Read())
            {
                results.Add(
                    new NameSet(
                        reader.GetStringNullable(0),
                        reader.GetStringNullable(1)));
            }

            // Sorted by address, then name, so the condensing step starts from a repeatable order.
            return results.OrderBy(x => x.Address).ThenBy(x => x.Name);
        }

        /// <summary>
        /// Reads the first column of each row until the current result set is exhausted. The next
        /// three readers work the same way, each on its own result set.
        /// </summary>
        private static IEnumerable<string> ReadAttachmentList(DbDataReader reader)
        {
            var results = new List<string>();

            while (reader.Read())
            {
                results.Add(reader.GetString(0));
            }

            return results;
        }

        private static IEnumerable<NameSet> ReadBccList(DbDataReader reader)
        {
            var results = new List<NameSet>();

            while (reader.Read())
            {
                results.Add(
                    new NameSet(
                        reader.GetStringNullable(0),
                        reader.GetStringNullable(1)));
            }

            return results;
        }

        private static IEnumerable<NameSet> ReadCcList(DbDataReader reader)
        {
            var results = new List<NameSet>();

            while (reader.Read())
            {
                results.Add(
                    new NameSet(
                        reader.GetStringNullable(0),
                        reader.GetStringNullable(1)));
            }

            return results;
        }

        private static IEnumerable<NameSet> ReadToList(DbDataReader reader)
        {
            var results = new List<NameSet>();

            while (reader.Read())
            {
                results.Add(
                    new NameSet(
                        reader.GetStringNullable(0),
                        reader.GetStringNullable(1)));
            }

            return results;
        }

        /// <summary>
        /// Maps each docid to the id of its top-level message (quoteOrder 0). Docids with no such
        /// message are missing from the result, and ToDictionary throws if a docid comes back
        /// twice.
        /// </summary>
        public IDictionary<string, int> GetMessageIds(IEnumerable<string> docIds)
        {
            const string query = @"
                SELECT m.docid, m.id
                FROM [Threading].[Messages] m
                JOIN @docIds d ON d.docId = m.docId
                WHERE m.[quoteOrder] = 0;
                ";

            // The records are built lazily, as the parameter is sent, and each one is one row of
            // the Threading.DocIdList table type.
            var docIdList = docIds.Select(ToSqlDataRecord);

            return _database.ExecuteCollection<Tuple<string, int>>(
                                 query,
                                 CommandType.Text,
                                 new SqlParameter("@docIds", SqlDbType.Structured)
                                     {
                                         TypeName = "Threading.DocIdList",
                                         Value = docIdList
                                     })
                .ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// Must match the one-column shape of Threading.DocIdList, with docids of up to 128
        /// characters.
        /// </summary>
        private static readonly SqlMetaData[] DocIdMetaData = {
            new SqlMetaData("id", SqlDbType.NVarChar, 128)
        };

        /// <summary>
        /// A new record is made per docid, because each element of the parameter's sequence stands
        /// for a separate row.
        /// </summary>
        private static SqlDataRecord ToSqlDataRecord(string docid)
        {
            var result = new SqlDataRecord(DocIdMetaData);
            result.SetString(0, docid);
            return result;
        }

        /// <summary>
        /// Sends the group ids as a table-valued parameter and folds the returned (groupId, docId)
        /// rows into one docid array per group. Groups with no rows are absent from the dictionary.
        /// </summary>
        public IDictionary<int, string[]> GetDocIdsForOriginalMessages(IEnumerable<int> groupIds, bool includeAttachments = true)
        {
            var groupIdList = groupIds.Select(ToSqlDataRecord);

            return _database.ExecuteCollection<Tuple<int, string>>(
                                "Threading.Message_GetDocIds_ForGroups",
                                CommandType.StoredProcedure,
                                new SqlParameter("@includeAttachments", includeAttachments),
                                new SqlParameter("@groupIds", SqlDbType.Structured)
                                                          {
                                                              TypeName = "Threading.MessageListTable",
                                                              Value = groupIdList
                                                          })
                            .GroupBy(a => a.Item1, a => a.Item2)
                            .Select(dupeSet => Tuple.Create(dupeSet.Key, dupeSet.ToArray()))
                            .ToDictionary(x => x.Item1, x => x.Item2);
        }

        /// <summary>
        /// Row shape for Threading.MessageListTable when sent as records; BuildMessageListTable
        /// produces the same one-int-column shape as a DataTable.
        /// </summary>
        private static readonly SqlMetaData[] IdMetaData = {
            new SqlMetaData("id", SqlDbType.Int)
        };

        private static SqlDataRecord ToSqlDataRecord(int id)
        {
            var result = new SqlDataRecord(IdMetaData);
            result.SetInt32(0, id);
            return result;
        }

        /// <summary>
        /// Iterator that pages through the procedure's results, at most 100000 ids per call, and
        /// yields one array of second values for each distinct first value in a page. Nothing runs
        /// until enumeration starts.
        /// </summary>
        public IEnumerable<string[]> GetSubjectsThatAppearTogether()
        {
            string startingPoint = null;
            SqlParameter endingPointParam = null;

            // The lambda reads startingPoint when it runs and assigns a new output parameter to
            // endingPointParam on every call, so the value checked below always belongs to the
            // query that just finished.
            Func<IList<Tuple<string, string>>> queryDelegate =
                () => _database.ExecuteCollection<Tuple<string, string>>("Threading.Message_GetSubjectsThatAppearTogether",
                        CommandType.StoredProcedure,
                        new SqlParameter("@maximumIds", 100000),
                        new SqlParameter("@startingPoint", SqlDbType.NVarChar, 128) { Value = (object)startingPoint ?? DBNull.Value },
                        endingPointParam = new SqlParameter("@lastCheckedID", SqlDbType.NVarChar, 128) { Direction = ParameterDirection.Output }
                    );

            var queryTask = Task.Factory.StartNew(queryDelegate);

            while (queryTask != null)
            {
                // Blocks until the current page is back; its output parameter is then filled in.
                var result = queryTask.Result;

                // A null cursor from the procedure marks the last page and ends the loop once this
                // page has been yielded.
                if (endingPointParam.Value == DBNull.Value)
                {
                    queryTask = null;
                }
                else
                {
                    // The last checked id becomes the start of the next page.
                    startingPoint = (string)endingPointParam.Value;

                    // The next page is started before this page is grouped and yielded, so the
                    // database works while the caller consumes results.
                    queryTask = Task.Factory.StartNew(queryDelegate);

                }

                // Example: rows ("s1", "a"), ("s1", "b"), ("s2", "c") yield ["a", "b"] and then
                // ["c"].
                var collection = from row in result
                                 group row.Item2 by row.Item1 into sets
                                 select sets.ToArray();

                foreach (var item in collection)
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// Runs six separate queries for one docid and builds Message objects from them.
        /// SingleOrDefault returns null when no base rows come back and throws if the rows form
        /// more than one top-level chain.
        /// </summary>
        public Message GetMessage(string docid)
        {
            var toLookup = GetNameList(docid, "[Messages_to]");
            var ccLookup = GetNameList(docid, "[Messages_cc]");
            var bccLookup = GetNameList(docid, "[Messages_bcc]");
            var attachmentLookup = GetAttachmentLists(docid);
            var messageDetails = GetBaseMessageDetails(docid);
            // The attachment hashes are looked up by parent docid and shared by every message
            // built for this document.
            var attachmentHashes = GetAttachmentHashes(docid);

            return CreateMessages(docid, messageDetails, toLookup, ccLookup, bccLookup, attachmentLookup, attachmentHashes)
                .SingleOrDefault();
        }

        private IEnumerable<MessageDetails> GetBaseMessageDetails(string docid)
        {
            // Column layout: 0 id, 1 group id (nullable), 2 sent ticks, 3 subject, 4 to 6 sender
            // id, name and address, 7 quote order, 8 to 10 body paragraph fields, 11 conversation
            // index, 12 parent id, 13 load id.
            ResultParser<MessageDetails> parser = (reader =>
            {
                // The body hash in column 9 is read as a 20-byte SHA-1 digest into a new buffer
                // for each row.
                var hashBuffer = new byte[20];
                reader.GetBytes(9, 0, hashBuffer, 0, 20);

                return new MessageDetails
                    {
                        Id = reader.GetInt32(0),
                        GroupId = reader.GetInt32Nullable(1),
                        Sent = new DateTime(reader.GetInt64(2)),
                        From = new NameSet(reader.GetInt32(4), reader.GetStringNullable(5), reader.GetStringNullable(6)),
                        Subject = reader.GetString(3),
                        Body = new Paragraph(reader.GetInt32(8), new Sha1Hash(hashBuffer), reader.GetString(10)),
                        ConversationIndex = reader.GetStringNullable(11),
                        ParentId = reader.GetStringNullable(12),
                        LoadId = reader.GetInt32(13),
                        QuoteOrder = reader.GetInt32(7)
                    };
            });

            return _database.ExecuteCollection(
                "Threading.Message_GetBaseDetails",
                parser,
                CommandType.StoredProcedure,
                new SqlParameter("@docid", docid));
        }

        /// <summary>
        /// Holds one base row from Threading.Message_GetBaseDetails until CreateMessages turns it
        /// into a Message.
        /// </summary>
        private class MessageDetails
        {
            public int Id { get; set; }
            public int? GroupId { get; set; }
            public DateTime Sent { get; set; }
            public NameSet From { get; set; }
            public string Subject { get; set; }
            public Paragraph Body { get; set; }
            public int QuoteOrder { get; set; }
            public string ConversationIndex { get; set; }
            public string ParentId { get; set; }
            public int LoadId { get; set; }
        }

        private Dictionary<int, List<NameSet>> GetNameList(string docid, string tableName)
        {
            // The table name is formatted into the SQL text because an identifier can't be passed
            // as a parameter. GetMessage passes the To, Cc and Bcc link tables.
            var query = string.Format(@"
                SELECT m.[id] AS MessageId, n.[id] AS NameId, 
                    n.[Name], n.[address]
                FROM [Threading].[Messages] m
                JOIN [Threading].{0} o ON m.[id] = o.[messageid]
                JOIN [Threading].[Names] n on n.[id] = o.[nameset]
                WHERE m.[docid] = @docid", tableName);

            IList<NameListResult> nameSets =
                _database.ExecuteCollection<NameListResult>(query,
                                                    CommandType.Text,
                                                    new SqlParameter("@docId", docid));

            // Groups name rows by message id, because one docid can hold several messages: the
            // top-level one and those it quotes.
            var nameSetLookup =
                new Dictionary<int, List<NameSet>>();

            foreach (var row in nameSets)
            {
                List<NameSet> setList;

                if (!nameSetLookup.TryGetValue(row.MessageId, out setList))
                {
                    setList = new List<NameSet>();
                    nameSetLookup.Add(row.MessageId, setList);
                }

                setList.Add(new NameSet(
                                row.NameId,
                                row.Name,
                                row.Address));
            }

            return nameSetLookup;
        }

        private class NameListResult
        {
            public int MessageId { get; set; }
            public int NameId { get; set; }
            public string Name { get; set; }
            public string Address { get; set; }
        }

        /// <summary>
        /// Returns attachment names for every message stored under the docid, keyed by message id,
        /// in the same way GetNameList groups names.
        /// </summary>
        private Dictionary<int, List<string>> GetAttachmentLists(string docid)
        {
            IList<AttachmentResult> results =
                _database.ExecuteCollection<AttachmentResult>(
                    @"
                SELECT [id] as MessageId, [value] as Attachment
                FROM [Threading].[Messages]
                JOIN [Threading].[Messages_attachments] ON [Messages].[id] = [messageid]
                WHERE [docid] = @docId",
                    CommandType.Text,
                    new SqlParameter("@docId", docid));

            var attachmentLookup = new Dictionary<int, List<string>>();

            foreach (var row in results)
            {
                List<string> attachments;

                if (!attachmentLookup.TryGetValue(row.MessageId, out attachments))
                {
                    attachments = new List<string>();
                    attachmentLookup.Add(row.MessageId, attachments);
                }

                attachments.Add(row.Attachment);
            }

            return attachmentLookup;
        }

        private IEnumerable<string> GetAttachmentHashes(string parentDocId)
        {
            return _database.ExecuteCollection<string>("Threading.Document_GetAttachmentFileHashes",
                CommandType.StoredProcedure,
                new SqlParameter("@parentId", parentDocId));
        }

        private class AttachmentResult
        {
            public int MessageId { get; set; }
            public string Attachment { get; set; }
        }

        /// <summary>
        /// Links base rows into chains: each new Message gets the previous one in the chain as an
        /// argument. A row with QuoteOrder 0 closes a chain and is yielded.
        /// </summary>
        private static IEnumerable<Message> CreateMessages(
             string docid,
             IEnumerable<MessageDetails> messageDetails,
            Dictionary<int, List<NameSet>> toLookup,
            Dictionary<int, List<NameSet>> ccLookup,
            Dictionary<int, List<NameSet>> bccLookup,
            Dictionary<int, List<string>> attachmentLookup,
            IEnumerable<string> attachmentHashes)
        {
            Message head = null;
            // Materialized once so that every Message in the loop gets the same list instead of
            // re-running the query on each enumeration.
            attachmentHashes = attachmentHashes.ToList();

            foreach (var md in messageDetails)
            {
                head =
                    new Message(
                        md.Id,
                        md.GroupId,
                        docid,
                        md.Sent,
                        md.Subject,
                        md.From,
                        GetNameList(md.Id, toLookup),
                        GetNameList(md.Id, ccLookup),
                        GetNameList(md.Id, bccLookup),
                        md.Body,
                        md.ParentId,
                        GetAttachmentList(md.Id, attachmentLookup),
                        head,
                        md.ConversationIndex,
                        md.LoadId,
                        attachmentHashes);

                // Example: rows with quote orders 2, 1, 0 give one Message for order 0 whose chain
                // reaches back through 1 to 2; the next row starts a new chain.
                if (md.QuoteOrder == 0)
                {
                    yield return head;
                    head = null;
                }
            }

            // Rows after the last QuoteOrder 0 row still form a chain, and its last message is
            // yielded here.
            if (head != null)
            {
                yield return head;
            }
        }

        /// <summary>
        /// Returns an empty sequence instead of null when a message has no rows in that table, so
        /// Message always gets an enumerable.
        /// </summary>
        private static IEnumerable<NameSet> GetNameList(int messageId, Dictionary<int, List<NameSet>> lookup)
        {
            List<NameSet> nameSetsList;
            if (!lookup.TryGetValue(messageId, out nameSetsList))
            {
                return Enumerable.Empty<NameSet>();
            }

            return nameSetsList;
        }

        private static IEnumerable<string> GetAttachmentList(int messageId, Dictionary<int, List<string>> lookup)
        {
            List<string> attachmentList;
            if (!lookup.TryGetValue(messageId, out attachmentList))
            {
                return Enumerable.Empty<string>();
            }

            return attachmentList;
        }

        public IEnumerable<string> GetSubjectsWithUndedupedMessages()
        {
            return _database.ExecuteCollection<string>(
                "Threading.Message_GetSubjects_ForUndeduplicatedMessages",
                CommandType.StoredProcedure);
        }

        public IEnumerable<string> GetAllDocIds()
        {
            return _database.ExecuteCollection<string>(
                "[Threading].[Message_GetAllDocIds]",
                CommandType.StoredProcedure);
        }

        /// <summary>
        /// Resolves the id to its docid and loads the whole document. The result is the document's
        /// top-level message, which need not have this id.
        /// </summary>
        public Message GetMessage(int id)
        {
            var docId = _database.ExecuteScalar<string>(
                "Threading.Message_GetDocId",
                CommandType.StoredProcedure,
                new SqlParameter("@id", id));

            return GetMessage(docId);
        }

        /// <summary>
        /// Buckets the assignments by group id, sends one procedure call per group and returns the
        /// sum of affected rows. For example, (g1, m1), (g1, m2), (g2, m3) become two calls, one
        /// with two ids and one with one.
        /// </summary>
        public int UpdateGroupIdAssignments(IList<MessageGroupIdAssignment> assignments)
        {
            var groups = DigestGroupAssignments(assignments);

            int rows = 0;

            foreach (var groupId in groups.Keys)
            {
                rows += UpdateGroupIdAssignments(groupId, groups[groupId]);
            }

            return rows;
        }

        /// <summary>
        /// Each count comes back as a single scalar from its own stored procedure.
        /// </summary>
        public int CountMessages()
        {
            return _database.ExecuteScalar<int>(
                "Threading.Message_Count_TopLevel",
                CommandType.StoredProcedure);
        }

        public int CountUnprocessedMessages()
        {
            return _database.ExecuteScalar<int>(
                "Threading.Message_Count_Unprocessed",
                CommandType.StoredProcedure);
        }

        public int CountDistinctMessages()
        {
            return _database.ExecuteScalar<int>(
                "Threading.Message_Count_NonDuplicates",
                CommandType.StoredProcedure);
        }

        /// <summary>
        /// Sends the message ids as a Threading.MessageListTable parameter, so the procedure sets
        /// the same group id on all of them in one call.
        /// </summary>
        private int UpdateGroupIdAssignments(int groupId, IEnumerable<int> list)
        {
            var messageIds = BuildMessageListTable(list);

            return _database.ExecuteNonQuery(
                "Threading.Message_Update_GroupIds",
                CommandType.StoredProcedure,
                new SqlParameter("@groupid", groupId),
                new SqlParameter("@input", SqlDbType.Structured)
                                            {
                                                TypeName = "Threading.MessageListTable",
                                                Value = messageIds
                                            });
        }

        /// <summary>
        /// Builds a DataTable with one int column, "id", with one row per id in input order.
        /// Duplicate ids are kept as separate rows.
        /// </summary>
        internal static DataTable BuildMessageListTable(IEnumerable<int> messageIds)
        {
            var result = new DataTable();

            result.Columns.Add("id", typeof(int));

            foreach (var id in messageIds)
            {
                var row = result.NewRow();

                row[0] = id;

                result.Rows.Add(row);
            }

            return result;
        }

        /// <summary>
        /// The group lists keep the order in which the assignments arrive.
        /// </summary>
        private static Dictionary<int, List<int>> DigestGroupAssignments(IEnumerable<MessageGroupIdAssignment> assignments)
        {
            var output = new Dictionary<int, List<int>>();

            foreach (var assignment in assignments)
            {
                List<int> group;

                if (!output.TryGetValue(assignment.GroupId, out group))
                {
                    group = new List<int>();
                    output[assignment.GroupId] = group;
                }

                group.Add(assignment.MessageId);
            }

            return output;
        }

        /// <summary>
        /// Checks INFORMATION_SCHEMA for a Threading.GroupIdSnapshot table and casts the answer to
        /// a bit, so it comes back as a bool.
        /// </summary>
        public bool DetectDeduplicationSnapshot()
        {
            const string query = "IF EXISTS (   SELECT * FROM INFORMATION_SCHEMA.TABLES   WHERE TABLE_SCHEMA = 'Threading'   AND   TABLE_NAME = 'GroupIdSnapshot') SELECT CAST (1 AS BIT) ELSE SELECT CAST (0 AS BIT) ";

            return _database.ExecuteScalar<bool>(query, CommandType.Text);
        }

        /// <summary>
        /// These three methods only run their procedures; the rollback and drop procedures act on
        /// the snapshot that Message_Snapshot_GroupIds makes.
        /// </summary>
        public void CreateDeduplicationSnapshot()
        {
            _database.ExecuteNonQuery(
                "Threading.Message_Snapshot_GroupIds",
                CommandType.StoredProcedure);
        }

        public void RollbackDeduplicationSnapshot()
        {
            _database.ExecuteNonQuery(
                "Threading.Message_Recover_GroupIds_FromSnapshot",
                CommandType.StoredProcedure);
        }

        public void RemoveDeduplicationSnapshot()
        {
            _database.ExecuteNonQuery(
                "Threading.Message_Drop_GroupIdSnapshot",
                CommandType.StoredProcedure);
        }

        public void FinishDeduplication()
        {
            // Passes one entry naming the messages table and its group id index to the rebuild.
            _database.RebuildIndexes(new[] { new[] { "messages", "index_messages_groupid" } });
        }
    }
}
