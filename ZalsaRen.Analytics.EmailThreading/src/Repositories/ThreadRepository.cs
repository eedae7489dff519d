/*
 * Writes and reads email-thread results in SQL Server, grouped by numbered result sets. To write a
 * set, the caller creates it with CreateResultSet, passes the new threads to InsertThreads, and
 * then calls FinishResultSet, which either finalizes the set or deletes it. InsertThreads loads
 * the old threads from the previous set that share messages with the new ones and reuses or
 * creates thread ids. It also decides each thread's modification date and expands every message
 * into rows for its duplicate docids and attachments, inserting them through a table-valued
 * parameter. The read methods rebuild threads and member lists from the latest stored set.
 */
namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using IXVARO.Analytics.Common.Database;
    using IXVARO.Analytics.Common.ExtensionMethods;
    using IXVARO.Analytics.Common.Monads;

    using ZalsaRen.Analytics.EmailThreading.Objects;
    using ZalsaRen.Analytics.EmailThreading.Processing;
    using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;
    using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;
    using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;
    using ZalsaRen.Analytics.EmailThreading.Data;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// The threads repository.
    /// </summary>
    public class ThreadRepository : IThreadRepository
    {
        /// <summary>
        /// Column order must match the Threading.ThreadDataTable table type and the ordinals 0 to
        /// 10 that ToSqlDataRecord writes, so adding or moving a column means changing all three
        /// together.
        /// </summary>
        private static readonly SqlMetaData[] ThreadMetadata = new[]
            {
                new SqlMetaData("resultSet", SqlDbType.Int), // resultset
                new SqlMetaData("docid", SqlDbType.NVarChar, 128L), // docid
                new SqlMetaData("parentid", SqlDbType.NVarChar, 128L), // parentid
                new SqlMetaData("isDuplicate", SqlDbType.Bit), // isDuplicate
                new SqlMetaData("thread", SqlDbType.Int), // thread id
                new SqlMetaData("threadSize", SqlDbType.Int), // thread size
                new SqlMetaData("threadModified", SqlDbType.DateTime), // thread mod date
                new SqlMetaData("index", SqlDbType.NVarChar, SqlMetaData.Max), // index
                new SqlMetaData("inclusiveMessage", SqlDbType.Bit), // inclusiveMessage
                new SqlMetaData("inclusiveAttachment", SqlDbType.Bit), // inclusiveAttachment
                new SqlMetaData("sort", SqlDbType.Int), // sort 
            };

        /// <summary>
        /// Single-column shape for the Threading.DocIdList table-valued parameters built by the
        /// string overload of ToSqlDataRecord.
        /// </summary>
        private static readonly SqlMetaData[] Metadata = new[]
                                             {
                                                 new SqlMetaData("@docid", SqlDbType.NVarChar, 128L),
                                             };

        /// <summary>
        /// The _database.
        /// </summary>
        private readonly IDatabase _database;

        /// <summary>
        /// The _message repository.
        /// </summary>
        private readonly IMessageRepository _messageRepository;

        /// <summary>
        /// The _document repository.
        /// </summary>
        private readonly IDocumentRepository _documentRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadRepository"/> class.
        /// </summary>
        /// <param name="database">
        /// The database.
        /// </param>
        /// <param name="messageRepository">
        /// The message repository.
        /// </param>
        /// <param name="documentRepository">
        /// The document repository.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public ThreadRepository(
            IDatabase database, 
            IMessageRepository messageRepository, 
            IDocumentRepository documentRepository)
        {
            // Each dependency is checked here, so a missing one fails at construction and not on
            // the first database or repository call.
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            if (messageRepository == null)
            {
                throw new ArgumentNullException("messageRepository");
            }

            if (documentRepository == null)
            {
                throw new ArgumentNullException("documentRepository");
            }

            this._database = database;
            this._messageRepository = messageRepository;
            this._documentRepository = documentRepository;
        }

        /// <summary>
        /// The insert threads.
        /// </summary>
        /// <param name="threads">
        /// The threads.
        /// </param>
        public void InsertThreads(IEnumerable<MessageThread> threads, int resultSetId)
        {
            // The threads are materialized once because GenerateUpdateInfo writes Id and
            // ModificationDate onto these objects, and the same instances must be the ones later
            // read when the rows are built.
            var threadList = threads.ToList();
            // Lazy, so the message ids are only enumerated when GetThreadsForMessages builds its
            // table parameter.
            var newThreadMessages = threadList.SelectMany(x => x.Messages);

            Debug.Print("BEGIN: Update thread data");

            // Becomes 0 when the stored procedure finds no earlier set.
            var previousResultSetId = this.GetPreviousResultSetId(resultSetId);
            var oldThreads = this.GetThreadsForMessages(newThreadMessages, previousResultSetId);
            // Thread ids are assigned here, which can insert new thread rows through Thread_Create
            // before any ThreadIndex row is written.
            var threadUpdates = this.GenerateUpdateInfo(threadList, oldThreads);
            // Both assertions carry [Conditional("DEBUG")], so in other builds the calls are
            // removed along with the ToList copies in their arguments.
            AssertNoDuplicateRows(threadUpdates.ToList());
            this.AssertNoOrphanedMessages(threadUpdates.ToList(), oldThreads);
            this.InsertThreadData(threadUpdates, resultSetId);

            Debug.Print("END: Update thread data");
        }

        private void InsertThreadData(IEnumerable<ThreadUpdateRecord> updates, int resultSetId)
        {
            var recs = updates.Select(u => ToSqlDataRecord(u, resultSetId));

            this._database.ExecuteNonQuery(
                @"
                INSERT INTO [Threading].[ThreadIndex] (
                    [resultSet], [docId], [parentId], [isDuplicate], [thread], [threadSize], [threadModified], 
                    [indexString], [inclusiveMessage], [inclusiveAttachment], [sort] )
                SELECT [resultSet], [docId], [parentId], [isDuplicate], [thread], [threadSize], [threadModified], 
                       [indexString], [inclusiveMessage], [inclusiveAttachment], [sort] 
                FROM @input",
                CommandType.Text,
                new SqlParameter("@input", SqlDbType.Structured)
                {
                    TypeName = "Threading.ThreadDataTable",
                    Value = recs
                });
        }

        /// <summary>
        /// Each value goes to the ordinal of its column in ThreadMetadata. Only the parent id uses
        /// the nullable setter, because root messages carry a null ParentId.
        /// </summary>
        private static SqlDataRecord ToSqlDataRecord(ThreadUpdateRecord rec, int resultSetId)
        {
            var reclist = new SqlDataRecord(ThreadMetadata);
            reclist.SetInt32(0, resultSetId);
            reclist.SetString(1, rec.DocId);
            reclist.SetStringNullable(2, rec.ParentId);
            reclist.SetBoolean(3, rec.IsDuplicate);
            reclist.SetInt32(4, rec.Thread);
            reclist.SetInt32(5, rec.ThreadSize);
            reclist.SetDateTime(6, rec.Timestamp);
            reclist.SetString(7, rec.ThreadIndex);
            reclist.SetBoolean(8, rec.InclusiveMessage);
            reclist.SetBoolean(9, rec.InclusiveAttachment);
            reclist.SetInt32(10, rec.ThreadSort);
            return reclist;
        }

        /// <summary>
        /// Get a list of all existing threads related to the new threads being created.
        /// </summary>
        /// <param name="newThreadMessages">
        /// The new Thread Messages.
        /// </param>
        /// <param name="resultSet">
        /// The result Set.
        /// </param>
        /// <returns>
        /// List of threads that already contain some of the new thread messages
        /// </returns>
        private List<MessageThread> GetThreadsForMessages(IEnumerable<Message> newThreadMessages, int resultSet)
        {
            // The stored procedure returns the ids of threads in the given result set that contain
            // any of these messages. Each id is then rebuilt through GetThread, which costs one
            // query per thread plus the message lookups.
            var rawMessageIds = MessageRepository.BuildMessageListTable(newThreadMessages.Select(x => x.Id));
            return
                this._database.ExecuteCollection<int>(
                                "Threading.Thread_Get_ForMessages", 
                                CommandType.StoredProcedure, 
                                new SqlParameter("@resultset", resultSet),
                                new SqlParameter("@messages", SqlDbType.Structured) { TypeName = "Threading.MessageListTable", Value = rawMessageIds })
                        .Select(i => GetThread(i, resultSet))
                        .ToList();
        }

        /// <summary>
        /// Generate the update info.
        /// </summary>
        /// <param name="newThreads">
        /// The new threads.
        /// </param>
        /// <param name="oldThreads">
        /// The old threads.
        /// </param>
        private IEnumerable<ThreadUpdateRecord> GenerateUpdateInfo(
            IEnumerable<MessageThread> newThreads, 
            List<MessageThread> oldThreads)
        {
            // Each new thread is handled in turn. Its Id and ModificationDate must be set before
            // GenerateThreadRecords runs, because every row copies both values. AddRange fully
            // enumerates the record iterator, so all attachment and duplicate lookups happen
            // inside this loop.
            var updateRequests = new List<ThreadUpdateRecord>();

            foreach (var thread in newThreads)
            {
                var existingThreads = FindPreExistingThreads(oldThreads, thread);
                thread.Id = SelectThreadId(thread, existingThreads);
                thread.ModificationDate = DetermineModificationDate(thread, existingThreads);
                updateRequests.AddRange(GenerateThreadRecords(thread, this._messageRepository, this._documentRepository));
            }

            return updateRequests;
        }

        private static DateTime DetermineModificationDate(MessageThread thread, List<MessageThread> existingThreads)
        {
            // The old date is kept only when exactly one old thread overlaps the new one. Both
            // trees are traversed ordered by Sent and compared element by element. For example,
            // old thread A,B and new thread A,B keep the old date, while A,B,C takes the new one.
            if (existingThreads.Count == 1) // Determine if any messages were added/removed
            {
                try
                {
                    var oldMessages = existingThreads[0].MessageTree.Traversal((x, y) => DateTime.Compare(x.Sent, y.Sent));
                    var newMessages = thread.MessageTree.Traversal((x, y) => DateTime.Compare(x.Sent, y.Sent));
                    if (oldMessages.SequenceEqual(newMessages))
                    {
                        return existingThreads[0].ModificationDate;
                    }
                }
                catch (Exception)
                {
                    // If traversal or comparison throws, the new thread's date is used.
                    return thread.ModificationDate;
                }
            }

            // Thread is larger or changed in some significant way, set modifcation date to that of the new thread
            return thread.ModificationDate;
        }

        [Conditional("DEBUG")]
        private static void AssertNoDuplicateRows(List<ThreadUpdateRecord> threadUpdates)
        {
            // Each DocId may appear at most once among all rows of the batch, including duplicate
            // and attachment rows. Any repeat throws with that docid.
            var existing = new HashSet<string>();
            foreach (var threadUpdate in threadUpdates)
            {
                if (!existing.Add(threadUpdate.DocId))
                {
                    throw new Exception("Duplicate message detected: " + threadUpdate.DocId);
                }
            }
        }

        [Conditional("DEBUG")]
        private void AssertNoOrphanedMessages(
            List<ThreadUpdateRecord> threadUpdates, 
            IEnumerable<MessageThread> oldThreads)
        {
            // Every old message that is its own group master must appear among the new rows. Row
            // docids are mapped to message ids through the message repository, and docids with no
            // mapping, such as attachments, are skipped.
            var oldMessageIds = oldThreads.SelectMany(ot => ot.Messages, (ot, m) => m.Id);
            var updateMessageIds = this._messageRepository.GetMessageIds(threadUpdates.Select(x => x.DocId));
            var updateMessageIdSet = new SortedSet<int>();
            foreach (var threadUpdate in threadUpdates)
            {
                if (updateMessageIds.ContainsKey(threadUpdate.DocId))
                {
                    updateMessageIdSet.Add(updateMessageIds[threadUpdate.DocId]);
                }
            }

            // IsMasterMessage makes one stored-procedure call per old message id.
            foreach (var masterId in oldMessageIds.Where(this.IsMasterMessage))
            {
                if (!updateMessageIdSet.Contains(masterId))
                {
                    throw new Exception("Orphan message detected: " + masterId);
                }
            }
        }

        private bool IsMasterMessage(int messageId)
        {
            // A message counts as a master when the group id stored for it equals its own id.
            return this.GetGroupIdForMessage(messageId) == messageId;
        }

        private int GetGroupIdForMessage(int messageId)
        {
            var stored =
                this._database.ExecuteScalar<int>("Threading.Message_GetGroupId_ForMessage", CommandType.StoredProcedure, new SqlParameter("@messageId", messageId));
            return stored;
        }

        private static List<MessageThread> FindPreExistingThreads(
            IEnumerable<MessageThread> oldThreads,
            MessageThread thread)
        {
            // An old thread qualifies when it shares at least one message id with the new thread.
            // The set makes each membership check a lookup rather than a scan.
            var messages = new SortedSet<int>(thread.Messages.Select(x => x.Id));
            var threads = oldThreads.Where(
                t => t.Messages.Any(
                    x => messages.Contains(x.Id)));
            return threads.ToList();
        }

        /// <summary>
        /// Picks the old thread holding the message nearest the new tree's root, keeping the most
        /// senior existing thread id when threads merge; with no match a new id is created.
        /// </summary>
        private int SelectThreadId(MessageThread newThread, List<MessageThread> existingThreads)
        {
            // Example: the new tree has root R at depth 0, B at depth 1 and C at depth 2. If old
            // thread X holds C and old thread Y holds B, X scores 2 and Y scores 1, so Y's id is
            // kept.
            MessageThread closestExistingThread = null;
            if (existingThreads.Any())
            {
                // The lookup maps each message id in the new tree to its depth.
                var depthMap = this.BuildThreadDepthLookup(newThread);
                var minDepthForMatch = int.MaxValue;
                foreach (var existingThread in existingThreads)
                {
                    // An old thread's depth is the smallest depth of any of its messages in the
                    // new tree; an old thread sharing no message with that tree is never chosen.
                    int depthOfThreadInNewThreadTree = existingThread.Messages
                        .Where(m => depthMap.ContainsKey(m.Id))
                        .Select(m => depthMap[m.Id])
                        .DefaultIfEmpty(int.MaxValue)
                        .Min();
                    // Because the test is >=, a tie keeps the thread met first, in the order the
                    // old threads were returned. Since the minimum starts at int.MaxValue, a score
                    // of int.MaxValue can never win.
                    if (depthOfThreadInNewThreadTree >= minDepthForMatch)
                    {
                        continue;
                    }

                    minDepthForMatch = depthOfThreadInNewThreadTree;
                    closestExistingThread = existingThread;
                }
            }

            // When no old thread matches, Thread_Create inserts a thread and returns its new id.
            return closestExistingThread != null ? closestExistingThread.Id : this.CreateNewThread();
        }

        private int CreateNewThread()
        {
            var threadId = this._database.ExecuteScalar<int>("Threading.Thread_Create", CommandType.StoredProcedure);
            return threadId;
        }

        private Dictionary<int, int> BuildThreadDepthLookup(MessageThread newThread)
        {
            // ToDictionary throws if a message id occurs twice in the tree, so ids within one
            // thread tree must be unique.
            return this.TraverseAndReturnDepths(newThread.MessageTree).ToDictionary(
                record => record.Key,
                record => record.Value);
        }

        /// <summary>
        /// Pre-order walk: the root is paired with depth 0, each child subtree adds one level, and
        /// a node is yielded before its descendants. Each level of nesting adds another iterator.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> TraverseAndReturnDepths(ITree<Message> tree, int depth = 0)
        {
            yield return new KeyValuePair<int, int>(tree.Value.Id, depth);

            var results = tree.Children.SelectMany(
                child => this.TraverseAndReturnDepths(child, depth + 1),
                (child, result) => result);
            foreach (var result in results)
            {
                yield return result;
            }
        }

        private static IEnumerable<ThreadUpdateRecord> GenerateThreadRecords(
            MessageThread thread, 
            IMessageRepository messageRepository,
            IDocumentRepository documentRepository)
        {
            // sortCounter is shared by all rows of the thread, so ThreadSort numbers message,
            // duplicate and attachment rows from 1 upward in the order they are emitted.
            var sortCounter = 0;
            var groupIds = thread.Messages.Select(x => x.GroupID.AsMaybe().ValueOrDefault).ToList();
            var messageDupeSets = messageRepository.GetDocIdsForOriginalMessages(groupIds, false);

            // The size counts messages, one group id per message, not the rows emitted. Duplicates
            // and attachments do not enlarge it.
            var threadSize = groupIds.Count;

            // Messages are emitted in the order given by the thread's GetSort, and that order sets
            // ThreadSort.
            foreach (var message in thread.Messages.OrderBy(thread.GetSort))
            {
                // A message with no parent falls back to itself, which the ReferenceEquals test
                // turns into a null ParentId for roots.
                var parent = thread.GetParent(message) ?? message;
                var parentId = ReferenceEquals(parent, message) ? null : parent.DocID; // this should be the parent master message for deduped messages
                var threadIndex = thread.GetIndex(message);

                // Descending on a bool puts true first, so the message's own docid leads and its
                // duplicates follow in docid order. For example, with master M and duplicates D3
                // and D1, the order is M, D1, D3.
                var docIdRecords = messageDupeSets[message.Id].OrderByDescending(x => x == message.DocID).ThenBy(x => x); // put the master message in first position, then order by docid
                foreach (var docId in docIdRecords)
                {
                    // Duplicate rows share the master's parent id and thread index, but only the
                    // master's own docid row can carry the inclusive flags.
                    var isMessage = docId == message.DocID;
                    var record = new ThreadUpdateRecord
                                     {
                                         Thread = thread.Id,
                                         ThreadSize = threadSize,
                                         DocId = docId,
                                         ParentId = parentId,
                                         IsDuplicate = !isMessage,
                                         ThreadIndex = threadIndex
                                     };

                    record.InclusiveMessage = isMessage && thread.InclusiveMessages.Contains(message);
                    record.InclusiveAttachment = isMessage && thread.InclusiveAttachments.Contains(message);
                    
                    record.Timestamp = thread.ModificationDate;
                    record.ThreadSort = ++sortCounter;

                    yield return record;

                    // attachments
                    var attachmentIds = documentRepository.GetAttachmentIds(docId);
                    var attCounter = 0;
                    foreach (var attachmentid in attachmentIds.OrderBy(x => x))
                    {
                        var attachmentRecord = new ThreadUpdateRecord
                        {
                            Thread = thread.Id,
                            ThreadSize = threadSize,
                            DocId = attachmentid,
                            ParentId = docId,
                            IsDuplicate = false,
                            ThreadIndex = MessageThread.CombineIndexes(threadIndex, "A" + (++attCounter)),
                            InclusiveMessage = false,
                            InclusiveAttachment = false,
                            ThreadSort = ++sortCounter,
                            Timestamp = thread.ModificationDate,
                        };

                        yield return attachmentRecord;
                    }
                }
            }
        }

        /// <summary>
        /// The get subjects.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        public IEnumerable<string> GetSubjects()
        {
            // Returns every subject the Message_GetAllSubjects procedure yields.
            return this._database.ExecuteCollection<string>(
                "Threading.Message_GetAllSubjects", 
                CommandType.StoredProcedure);
        }

        public int CreateResultSet(string name, DateTime timestamp)
        {
            // The insert procedure returns the id of the new result set, which is then passed to
            // InsertThreads and FinishResultSet.
            return
                this._database.ExecuteScalar<int>(
                    "Threading.ResultSet_Insert", 
                    CommandType.StoredProcedure, 
                    new SqlParameter("@name", name),
                    new SqlParameter("@creationDate", timestamp));
        }

        private int GetPreviousResultSetId(int setId)
        {
            // A null result, meaning there is no earlier set, becomes 0, and that value is passed
            // on as the result-set filter when old threads are looked up.
            var previousResultSetId =
                this._database.ExecuteScalar<int?>(
                    "Threading.ResultSet_GetId_ForPreviousSet", 
                    CommandType.StoredProcedure, 
                    new SqlParameter("@setId", setId)) ?? 0;
            return previousResultSetId;
        }

        public void FinishResultSet(int resultSetId, bool success)
        {
            // Success finalizes the set and rebuilds its index. Failure deletes the set through
            // ResultSet_Delete.
            if (success)
            {
                this.FinalizeResultSet(resultSetId);
            }
            else
            {
                this.RollBackResultSet(resultSetId);
            }
        }

        public IDictionary<int, DateTime> GetThreadTimeStamps(int resultSet = -1)
        {
            // -1 means the most recent completed result set. If there is none, an empty dictionary
            // is returned.
            int? resultSetId = resultSet;
            if (resultSetId == -1)
            {
                resultSetId = this._database.ExecuteScalar<int?>("[Threading].[ResultSet_GetId_ForMostRecentCompletedSet]", CommandType.StoredProcedure);
                if (!resultSetId.HasValue)
                {
                    // result set is empty
                    return new Dictionary<int, DateTime>();
                }
            }

            // ToDictionary allows one row per thread, so a thread holding two different timestamps
            // in the same set would throw on the duplicate key.
            return this._database.ExecuteCollection<Tuple<int, DateTime>>(
                    @"SELECT [Thread], [TimeStamp]
                            FROM [Threading].[Results]
                            WHERE [resultset] = @ResultSet
                            GROUP BY [Thread], [TimeStamp]",
                    CommandType.Text,
                    new SqlParameter("@ResultSet", resultSetId))
                .ToDictionary(t => t.Item1, t => t.Item2);

        }

        public IList<ThreadMember> GetThreadMembers(IEnumerable<string> docIds)
        {
            // An empty input returns an empty list before any table parameter is sent.
            var idTable = docIds.Select(d => ToSqlDataRecord(d)).ToList();
            if (!idTable.Any())
            {
                return new List<ThreadMember>();
            }

            var p = new SqlParameter("@docIds", SqlDbType.Structured)
                        {
                            TypeName = "Threading.DocIdList",
                            Value = idTable
                        };

            // The query uses the highest ResultSet in ThreadIndex and returns every member of
            // every thread containing any requested docid, so docids that were not asked for are
            // included too. Messages and names are left-joined, so attachments still appear with
            // null message columns.
            var results = this._database.ExecuteCollection(
                @"DECLARE @ResultSet int = (SELECT MAX(ResultSet) FROM [Threading].[ThreadIndex]);
                SELECT t.[docid], t.[thread], t.[inclusiveMessage], t.[inclusiveAttachment],
	                t.[index].ToString() as [index], t.[sort], 
	                t.AttachSort, t.[threadSize], m.[id] as [messageId], m.[subject],
	                n.[name], n.[address], m.[sent], t.indexString, t.parentId
                FROM Threading.ThreadIndex t
                LEFT JOIN Threading.[Messages] m
	                ON m.docid = t.docid AND m.quoteorder = 0
                LEFT JOIN Threading.Names n ON m.[from] = n.[id]
                WHERE t.resultSet = @ResultSet 
	                AND t.thread IN (
		                SELECT [thread] FROM [Threading].ThreadIndex
                        WHERE resultSet = @ResultSet
                            AND docid IN (select docid FROM @docIds));",
                CreateThreadMember,
                CommandType.Text,
                new[] { p });

            // Members without a stored parent are filled in from the thread index before the list
            // is returned.
            PopulateParentIds(results);

            return results;
        }

        private static ThreadMember CreateThreadMember(DbDataReader reader)
        {
            // The ordinals follow the SELECT column order 0 to 14, so changing the query means
            // changing these reads. Column 12, sent, is read as a tick count.
            var docId = reader.GetString(0);
            var thread = reader.GetInt32Nullable(1);
            var inclusiveMessage = reader.GetBoolean(2);
            var inclusiveAttachment = reader.GetBoolean(3);
            var hierarchyId = reader.GetStringNullable(4);
            var sort = reader.GetInt32(5);
            var attachSort = reader.GetInt32Nullable(6);
            var threadSize = reader.GetInt32(7);
            var messageId = reader.GetInt32Nullable(8);
            var subject = reader.GetStringNullable(9);
            var fromName = reader.GetStringNullable(10);
            var fromAddress = reader.GetStringNullable(11);
            var sentTicks = reader.GetInt64Nullable(12);
            var index = reader.GetStringNullable(13);
            var parentId = reader.GetStringNullable(14);

            // When the stored thread or index is null, both come from the hierarchy string. For
            // example, "/17/3/" gives thread 17, and with attachSort 2 the index becomes
            // "17.3.A2". Either fallback needs a non-null hierarchy string.
            var threadId = thread ?? GetThreadId(hierarchyId);
            index = index
                    ?? FormatThreadIndex(hierarchyId, attachSort);
            var from = FormatName(fromName, fromAddress);
            DateTime? sent = sentTicks == null ? (DateTime?)null : new DateTime(sentTicks.Value);

            return
                CreateThreadMember(
                    docId,
                    threadId,
                    inclusiveMessage,
                    inclusiveAttachment,
                    index,
                    sort,
                    threadSize,
                    messageId,
                    subject,
                    from,
                    sent.HasValue ? sent.Value : (DateTime?)null,
                    parentId);
        }

        private static ThreadMember CreateThreadMember(
            string docId,
            int thread,
            bool inclusiveMessage,
            bool inclusiveAttachment,
            string index,
            int sort,
            int threadSize,
            int? messageId,
            string subject,
            string from,
            DateTime? sent,
            string parentId)
        {
            // Rows joined to a message become ThreadEmailMember with sender, subject and sent
            // date. This path expects sent to be present whenever messageId is. Other rows become
            // a plain ThreadMember.
            if (messageId.HasValue)
            {
                return new ThreadEmailMember
                           {
                               DocId = docId,
                               From = from,
                               IsInclusiveAttach = inclusiveAttachment,
                               IsInclusiveMessage = inclusiveMessage,
                               Level = GetLevel(index),
                               MessageId = messageId.Value,
                               ParentId = parentId,
                               Sent = sent.Value,
                               Subject = subject,
                               ThreadId = thread,
                               ThreadIndex = index,
                               ThreadSort = sort,
                               ThreadSize = threadSize,
                           };
            }

            return new ThreadMember
                       {
                           DocId = docId,
                           IsInclusiveAttach = inclusiveAttachment,
                           IsInclusiveMessage = inclusiveMessage,
                           Level = GetLevel(index),
                           ParentId = parentId,
                           ThreadId = thread,
                           ThreadIndex = index,
                           ThreadSize = threadSize,
                           ThreadSort = sort,
                       };
        }

        /// <summary>
        /// Name N and address A give "N &lt;A&gt;". If only one is present it is returned alone,
        /// and if both are missing the result is an empty string.
        /// </summary>
        private static string FormatName(string name, string address)
        {
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(name))
            {
                return address;
            }

            if (string.IsNullOrEmpty(address))
            {
                return name;
            }

            return name + " <" + address + ">";
        }

        private static int GetThreadId(string hierarchyId)
        {
            // Example: "/17/3/" splits to 17 and 3, and the first segment is the thread. "/" or an
            // empty string gives 0.
            var levels = hierarchyId.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (!levels.Any())
            {
                return 0;
            }

            return int.Parse(levels[0]);
        }

        private static string FormatThreadIndex(string hierarchyId, int? attachSort)
        {
            // Slash segments are joined with dots, and an attachment sort adds a final "A"
            // segment.
            IList<string> levels = hierarchyId.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (attachSort != null)
            {
                levels = levels.Concat(new[] { "A" + attachSort.Value }).ToList();
            }

            return string.Join(".", levels);
        }

        private static int GetLevel(string hierarchyId)
        {
            // The level is the number of dot segments minus two. For example, "17.3" gives 0,
            // "17.3.A2" gives 1 and "17" gives -1.
            var levels = hierarchyId.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return levels.Count() - 2;
        }

        private static void PopulateParentIds(IList<ThreadMember> rawResults)
        {
            var parentLookup = BuildParentDictionary(rawResults);
            // Only members whose ParentId is still null are changed. The parent is the docid found
            // under the index with its last dot segment removed, so "17.3.A2" looks up "17.3".
            foreach (var rawResult in rawResults.Where(x => x.ParentId == null))
            {
                var expectedParentIndex = GetExpectedParentIndex(rawResult.ThreadIndex);
                string parentDocId;
                if (parentLookup.TryGetValue(expectedParentIndex, out parentDocId))
                {
                    rawResult.ParentId = parentDocId;
                }
            }
        }

        private static Dictionary<string, string> BuildParentDictionary(IList<ThreadMember> rawResults)
        {
            // For each index the lowest docid is kept, compared without case. On the first
            // sighting TryGetValue fails and the null falls back to this docid. Later a docid
            // replaces the stored one only if it sorts lower, so seeing "B" and then "a" keeps
            // "a".
            var parentLookup = new Dictionary<string, string>();
            foreach (var rawResult in rawResults)
            {
                var threadIndex = rawResult.ThreadIndex;
                string lowestDocIdForIndex;
                if (parentLookup.TryGetValue(threadIndex, out lowestDocIdForIndex) &&
                    string.Compare(lowestDocIdForIndex, rawResult.DocId, StringComparison.OrdinalIgnoreCase) > 0)
                {
                    lowestDocIdForIndex = rawResult.DocId;
                }

                parentLookup[threadIndex] = lowestDocIdForIndex ?? rawResult.DocId;
            }

            return parentLookup;
        }

        private static string GetExpectedParentIndex(string index)
        {
            // An index without a dot is returned as it is. Such a member then gets the lowest
            // docid sharing its own index, which can be itself.
            var index1 = index.LastIndexOf('.');
            if (index1 < 0)
            {
                return index;
            }

            return index.Substring(0, index1);
        }

        public IEnumerable<int> GetFailedResultSets()
        {
            // Lists the result sets whose complete flag is 0.
            return this._database.ExecuteCollection<int>("SELECT * FROM [Threading].[ResultSets] WHERE [complete] = 0", CommandType.Text);
        }

        public MessageThread GetThread(int threadId, int resultSet)
        {
            var relationships =
                this._database.ExecuteCollection<ThreadResult>(
                    "Threading.Result_GetThread", 
                    CommandType.StoredProcedure, 
                    new SqlParameter("@resultSet", resultSet), 
                    new SqlParameter("@threadId", threadId));

            // The thread's modification date is the latest row timestamp. With no rows it stays
            // DateTime.MinValue.
            var lastModified = DateTime.MinValue;

            var inclusiveMessages = new List<int>();
            var inclusiveAttachments = new List<int>();
            var rawResults = new List<Tuple<int, int>>();
            foreach (var thread in relationships)
            {
                // A row with no parent is paired with itself, and CreateThread passes these root
                // rows on as one instance in both the parent and child positions.
                rawResults.Add(new Tuple<int, int>(thread.Message, thread.Parent ?? thread.Message));
                if (thread.InclusiveMessage)
                {
                    inclusiveMessages.Add(thread.Message);
                }

                if (thread.InclusiveAttachment)
                {
                    inclusiveAttachments.Add(thread.Message);
                }

                if (thread.Timestamp > lastModified)
                {
                    lastModified = thread.Timestamp;
                }
            }

            return this.CreateThread(threadId, lastModified, rawResults, inclusiveMessages, inclusiveAttachments);
        }

        private MessageThread CreateThread(
            int threadId,
            DateTime modificationDate,
            IEnumerable<Tuple<int, int>> relationships, 
            ICollection<int> inclusiveMessages, 
            ICollection<int> inclusiveAttachments)
        {
            // The cache fetches each message once and shares a single Message instance between its
            // parent and child roles, so relationships link the same objects.
            var messageLookup = new Dictionary<int, Message>();

            var thread = new MessageThread(threadId);
            thread.ModificationDate = modificationDate;
            foreach (var relationship in relationships)
            {
                var childId = relationship.Item1;
                var parentId = relationship.Item2;
                var child = this.GetMessage(childId, messageLookup);
                var parent = this.GetMessage(parentId, messageLookup);

                thread.Add(new ParentChildRelationship(parent, child));

                // The inclusive lists are plain lists, so each Contains check is a linear scan.
                if (inclusiveMessages.Contains(childId))
                {
                    thread.MarkInclusiveMessages(child);
                }

                if (inclusiveAttachments.Contains(childId))
                {
                    thread.MarkInclusiveAttachment(child);
                }
            }

            return thread;
        }

        private Message GetMessage(int messageId, Dictionary<int, Message> messageLookup)
        {
            Message result;
            if (!messageLookup.TryGetValue(messageId, out result))
            {
                result = this._messageRepository.GetMessage(messageId);
                messageLookup.Add(messageId, result);
            }

            return result;
        }

        private void FinalizeResultSet(int resultSetId)
        {
            // The set is finalized first, and then the ThreadIndex index named here is rebuilt.
            this._database.ExecuteNonQuery("Threading.ResultSet_Finalize", CommandType.StoredProcedure, 
                new SqlParameter("@resultSetId", resultSetId));

            var indices =
                new[]
                    {
                        new[] { "ThreadIndex", "pk__threadindex__resultset_docid" }
                    };

            this._database.RebuildIndexes(indices);
        }

        private void RollBackResultSet(int resultSetId)
        {
            this._database.ExecuteNonQuery("Threading.ResultSet_Delete", CommandType.StoredProcedure, new SqlParameter("@resultSetId", resultSetId));
        }

        public bool GetDeDuplicationRequired()
        {
            // Returns true when any primary message, one with quoteorder 0, still has no group id.
            const string sql = @"IF EXISTS(SELECT * FROM [Threading].[Messages]
			                WHERE  [quoteorder] = 0
				                AND [groupid] IS NULL)
	                SELECT 1;
                ELSE
	                SELECT 0";

            return this._database.ExecuteScalar<int>(sql, CommandType.Text) > default(int);
        }

        public bool GetThreadingRequired()
        {
            // Checks the highest result-set id, completed or not. Returns true when some primary
            // message that is ungrouped or its own group master has no thread row in that set.
            const string sql = @"
                DECLARE @resultSet INT = (SELECT MAX(id) FROM [Threading].[ResultSets]);
                IF EXISTS(SELECT * FROM [Threading].[Messages] m
			                LEFT JOIN [Threading].[ThreadIndex] r
				                   ON r.[docid] = m.[docId] AND r.[resultset] = @resultSet
			                WHERE  m.[quoteorder] = 0
				                AND (m.[groupid] IS NULL OR m.[groupid] = m.[id])
				                AND r.[thread] IS NULL)
	                SELECT 1
                ELSE
	                SELECT 0";

            return this._database.ExecuteScalar<int>(sql, CommandType.Text) > default(int);
        }

        public IList<string> GetThreadMembersForDocuments(IEnumerable<string> docIds)
        {
            // Uses the highest result-set id, or -1 when there are no sets. Returns the docids of
            // all members of threads that contain any input docid, with duplicates removed.
            const string memberSql =
                "DECLARE @resultSet INT = (SELECT COALESCE(MAX(id), -1) FROM Threading.ResultSets); "
                + "WITH threadList (thread) AS ( "
                + "  SELECT [thread] FROM Threading.ThreadIndex t "
                + "  JOIN @input i ON i.docId = t.docId "
                + "  WHERE t.resultSet = @resultSet) "
                + "SELECT [docId] FROM Threading.ThreadIndex i "
                + "JOIN threadList t ON t.thread = i.thread "
                + "WHERE i.resultSet = @resultSet;";

            var records = docIds.Select(d => ToSqlDataRecord(d)).ToList();

            // An empty input returns an empty list before any table parameter is sent.
            if (!records.Any())
            {
                return new List<string>();
            }
            
            var parameter = new SqlParameter("@input", SqlDbType.Structured)
            {
                TypeName = "Threading.DocIdList",
                Value = records
            };

            return this._database.ExecuteCollection<string>(memberSql, CommandType.Text, parameter).Distinct().ToList();
        }

        /// <summary>
        /// Builds one single-column record per docid, matching Metadata, for the DocIdList
        /// parameters.
        /// </summary>
        private static SqlDataRecord ToSqlDataRecord(string s)
        {
            var sqlDataRecord = new SqlDataRecord(Metadata);
            sqlDataRecord.SetString(0, s);
            return sqlDataRecord;
        }

        /// <summary>
        /// One row of the Threading.ThreadIndex insert, produced for a message docid, a duplicate
        /// docid or an attachment.
        /// </summary>
        private class ThreadUpdateRecord
        {
            public string DocId { get; set; }

            public string ParentId { get; set; }

            public bool IsDuplicate { get; set; }

            public int Thread { get; set; }

            public int ThreadSize { get; set; }

            public string ThreadIndex { get; set; }

            public bool InclusiveMessage { get; set; }

            public bool InclusiveAttachment { get; set; }

            public DateTime Timestamp { get; set; }

            public int ThreadSort { get; set; }
        }

        /// <summary>
        /// One row returned by Threading.Result_GetThread. Parent is null for a thread root.
        /// </summary>
        private class ThreadResult
        {
            public int Message { get; set; }

            public int? Parent { get; set; }

            public bool InclusiveMessage { get; set; }

            public bool InclusiveAttachment { get; set; }

            public DateTime Timestamp { get; set; }
        }
    }
}
