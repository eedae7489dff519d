using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;
using ZalsaRen.Analytics.EmailThreading.Processing.Parsing;
using Xunit;

namespace ZalsaRen.Analytics.EmailThreading.Tests
{
    /// <summary>
    /// Parsing, name matching, parent finding, threading and export over a small set of messages.
    /// </summary>
    public class EmailThreadingTests
    {
        private const string Original = @"From: Bob Jones <bob@example.com>
Sent: Monday, March 2, 2015 4:00 PM
To: Alice Smith <alice@example.com>
Subject: Budget review

Alice, can you review the attached budget?
";

        /// <summary>
        /// Each reply quotes the previous message after an "Original Message" separator, so the
        /// parser sees a nested chain.
        /// </summary>
        private const string Reply = @"From: Alice Smith <alice@example.com>
Sent: Tuesday, March 3, 2015 10:15 AM
To: Bob Jones <bob@example.com>
Cc: Carol White <carol@example.com>
Subject: RE: Budget review

Bob, the numbers look fine to me.

-----Original Message-----
" + Original;

        private const string SecondReply = @"From: Bob Jones <bob@example.com>
Sent: Tuesday, March 3, 2015 11:30 AM
To: Alice Smith <alice@example.com>
Subject: RE: Budget review

Thanks Alice, I will submit it today.

-----Original Message-----
" + Reply;

        /// <summary>
        /// Carol forwards Reply, on which she was copied, so the chain runs Carol, Alice, Bob.
        /// </summary>
        private const string Forward = @"From: Carol White <carol@example.com>
Sent: Wednesday, March 4, 2015 9:00 AM
To: Dave Brown <dave@example.com>
Subject: FW: Budget review

Dave, see the thread below.

-----Original Message-----
" + Reply;

        /// <summary>
        /// Another sender and subject, sent before Original. It must not join the budget thread.
        /// </summary>
        private const string Unrelated = @"From: Dave Brown <dave@example.com>
Sent: Monday, March 2, 2015 9:00 AM
To: Alice Smith <alice@example.com>
Subject: Lunch

Are you free for lunch on Friday?
";

        /// <summary>
        /// Id and group id are set to the same number, so each message is its own group.
        /// </summary>
        private static Message Parse(string docId, string text, int id) =>
            new MessageParsingEngine().Parse(docId, text).SetValues(id: id, groupId: id);

        private static NameSet Name(int id, string name, string address) => new NameSet(id, name, address);

        [Fact]
        public void ParserSplitsReplyAndForwardChainsIntoQuotedMessages()
        {
            var parser = new MessageParsingEngine();

            var reply = parser.Parse("DOC1", Reply);
            Assert.Equal("Alice Smith", reply.From.Name);
            Assert.Equal("alice@example.com", reply.From.Address);
            Assert.Equal(new[] { "bob@example.com" }, reply.To.Select(n => n.Address));
            Assert.Equal(new[] { "carol@example.com" }, reply.Cc.Select(n => n.Address));
            // The "RE: " prefix is stripped from the subject.
            Assert.Equal("Budget review", reply.Subject);
            Assert.Equal(new DateTime(2015, 3, 3, 10, 15, 0), reply.Sent);
            Assert.Contains("numbers look fine", reply.Body.CleanText);

            var quoted = reply.Quotation;
            Assert.NotNull(quoted);
            // A quoted message keeps the document id of the message it was found in.
            Assert.Equal("DOC1", quoted.DocID);
            Assert.Equal("bob@example.com", quoted.From.Address);
            Assert.Equal(new DateTime(2015, 3, 2, 16, 0, 0), quoted.Sent);
            Assert.Contains("review the attached budget", quoted.Body.CleanText);
            Assert.Null(quoted.Quotation);

            var forward = parser.Parse("DOC3", Forward);
            var chain = new List<Message>();
            for (var m = forward; m != null; m = m.Quotation) chain.Add(m);
            Assert.Equal(new[] { "carol@example.com", "alice@example.com", "bob@example.com" }, chain.Select(m => m.From.Address));
            Assert.Equal("dave@example.com", forward.To.Single().Address);

            // Text with no header labels is not a message.
            Assert.Null(parser.Parse("DOC9", "Just a note with no headers at all."));
        }

        [Fact]
        public void NameMatchingUsesExactNamesAndTheRepositoryMatchTable()
        {
            var alice = Name(1, "Alice Smith", "alice@example.com");
            var aliceWork = Name(2, "Smith, Alice", "asmith@work.example");
            var bob = Name(3, "Bob Jones", "bob@example.com");
            var engine = new NameMatchingEngine(new MemoryNameRepository(new Dictionary<int, HashSet<int>>
            {
                { 1, new HashSet<int> { 2 } },
                { 2, new HashSet<int> { 1 } },
            }));

            // Case is ignored in both name and address.
            Assert.True(engine.NamesMatch(alice, Name(9, "alice smith", "ALICE@example.com")));
            // Different name and address, matched only through the table, which lists the pair
            // both ways.
            Assert.True(engine.NamesMatch(alice, aliceWork));
            Assert.False(engine.NamesMatch(alice, bob));
            Assert.True(engine.ListContainsName(new List<NameSet> { bob, aliceWork }, alice));
            Assert.False(engine.ListContainsName(new List<NameSet> { bob }, alice));
            // Order does not matter, but every member of one list must match a member of the
            // other.
            Assert.True(engine.NameListsMatch(new List<NameSet> { alice, bob }, new List<NameSet> { bob, aliceWork }));
            Assert.False(engine.NameListsMatch(new List<NameSet> { alice, bob }, new List<NameSet> { bob }));
            Assert.False(engine.NameListsMatch(new List<NameSet> { alice }, new List<NameSet> { bob }));
        }

        [Fact]
        public void ParentFinderPicksTheMessageTheReplyQuotes()
        {
            var finder = new ParentFindingEngine(new NameMatchingEngine(new MemoryNameRepository(new Dictionary<int, HashSet<int>>())));
            var original = Parse("DOC0", Original, 1);
            var reply = Parse("DOC1", Reply, 2);
            var unrelated = Parse("DOC5", Unrelated, 5);

            // The unrelated message is passed over even though it is the first candidate.
            Assert.Equal("DOC0", finder.FindParent(reply, new[] { unrelated, original }).DocID);
            Assert.Null(finder.FindParent(original, new[] { unrelated }));

            // A conversation index one step (10 characters) longer than another names that message
            // as the parent, whatever the text says.
            var root = new string('A', 44);
            var indexedParent = unrelated.SetValues(conversationIndex: root);
            var indexedChild = reply.SetValues(conversationIndex: root + "0123456789");
            // Reply quotes Original, yet the message with the parent index wins.
            Assert.Equal("DOC5", finder.FindParent(indexedChild, new[] { original, indexedParent }).DocID);

            // The constructor rejects 1.5 as its second argument.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ParentFindingEngine(new NameMatchingEngine(new MemoryNameRepository(null)), 1.5));
        }

        [Fact]
        public void ParserReadsTwelveAmAsMidnight()
        {
            var parser = new MessageParsingEngine();
            // 12:30 AM is 00:30 and 12:30 PM is 12:30; adding 12 hours for every PM time would get
            // both wrong.
            Assert.Equal(new DateTime(2015, 3, 2, 0, 30, 0), parser.Parse("DOC0", Original.Replace("4:00 PM", "12:30 AM")).Sent);
            Assert.Equal(new DateTime(2015, 3, 2, 12, 30, 0), parser.Parse("DOC0", Original.Replace("4:00 PM", "12:30 PM")).Sent);
        }

        [Fact]
        public void ParentFinderSkipsACopyWithTheSameConversationIndex()
        {
            var finder = new ParentFindingEngine(new NameMatchingEngine(new MemoryNameRepository(new Dictionary<int, HashSet<int>>())));
            var root = new string('A', 44);
            var parent = Parse("DOC5", Unrelated, 5).SetValues(conversationIndex: root);
            var child = Parse("DOC1", Reply, 2).SetValues(conversationIndex: root + "0123456789");
            // The copy has the child's own index under another document id. It is listed first and
            // must not be taken as the parent.
            var copy = Parse("DOC7", Reply, 7).SetValues(conversationIndex: root + "0123456789");

            Assert.Equal("DOC5", finder.FindParent(child, new[] { copy, parent }).DocID);
        }

        [Fact]
        public void ThreadingEngineBuildsThreadIndexSortAndInclusiveness()
        {
            Framework.InitializeFramework();
            // Given out of date order, so the sort below must come from the engine.
            var messages = new[]
            {
                Parse("DOC2", SecondReply, 3),
                Parse("DOC0", Original, 1),
                Parse("DOC5", Unrelated, 5),
                Parse("DOC1", Reply, 2),
            };
            var manager = new OneUnitManager(messages);
            var threads = new MemoryThreadRepository();
            var engine = new MessageThreadingEngine(threads, manager,
                new ParentFindingEngine(new NameMatchingEngine(new MemoryNameRepository(new Dictionary<int, HashSet<int>>()))))
            {
                ParallelTaskCount = 1
            };

            engine.ThreadMessages("first run");

            Assert.True(manager.Released);
            // 7 is the id the fake CreateResultSet returns, and the run finishes it as a success.
            Assert.Equal(Tuple.Create(7, true), threads.Finished);
            Assert.Equal(2, threads.Inserted.Count);

            var budget = threads.Inserted.Single(t => t.Messages.Count() == 3);
            var byDoc = budget.Messages.ToDictionary(m => m.DocID);
            Assert.Equal("DOC0", budget.GetParent(byDoc["DOC1"]).DocID);
            Assert.Equal("DOC1", budget.GetParent(byDoc["DOC2"]).DocID);
            Assert.Null(budget.GetParent(byDoc["DOC0"]));

            Assert.Equal(new[] { 1, 2, 3 }, new[] { "DOC0", "DOC1", "DOC2" }.Select(d => budget.GetSort(byDoc[d])));
            // Each index appends the sort number of each message down the parent chain: DOC0 gives
            // 0.1, DOC1 0.1.2, DOC2 0.1.2.3.
            Assert.Equal("0.1", budget.GetIndex(byDoc["DOC0"]));
            Assert.Equal("0.1.2.3", budget.GetIndex(byDoc["DOC2"]));

            // Only the last reply holds the whole conversation.
            Assert.Equal(new[] { "DOC2" }, budget.InclusiveMessages.Select(m => m.DocID));

            var lunch = threads.Inserted.Single(t => t.Messages.Count() == 1);
            // A message alone in its thread is inclusive of itself.
            Assert.Equal(new[] { "DOC5" }, lunch.InclusiveMessages.Select(m => m.DocID));
        }

        [Fact]
        public void ExportFormattingWritesSelectedFieldsInFixedOrder()
        {
            // A unique temp file per run, deleted in finally even when an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), "040tests-" + Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                // Cc, Bcc and Conversants are not selected, so their columns do not appear.
                using (var export = new ExportFormattingEngine(new ExportFormat
                {
                    QuoteDelimiter = "\"",
                    CommaDelimiter = ",",
                    ValueSeparator = ";",
                    ThreadIdFormat = "T{0:D4}",
                    MessageIdFormat = "{0}",
                    SelectedFields = ExportFields.LoadName | ExportFields.DocId | ExportFields.ThreadId | ExportFields.ThreadIndex
                        | ExportFields.Inclusive | ExportFields.From | ExportFields.To | ExportFields.Attachments | ExportFields.SentDate,
                }, path))
                {
                    export.InitializeExport();
                    export.WriteRecord(new ExportRecord
                    {
                        DocId = "DOC1",
                        ThreadId = 12,
                        ThreadIndex = "12.1.2",
                        Inclusive = false,
                        Sent = new DateTime(2015, 3, 3, 10, 15, 0),
                        From = Name(1, "Alice Smith", "alice@example.com"),
                        To = new[] { Name(3, "Bob Jones", "bob@example.com"), Name(4, null, "ann@example.com"), Name(5, null, null) },
                        Cc = new NameSet[0],
                        Bcc = new NameSet[0],
                        Attachments = new[] { "budget.xlsx", "notes.txt" },
                        Conversants = new NameSet[0],
                        LoadName = "load1",
                    });
                }

                var lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                // Columns follow a fixed order, not the order the flags are listed in: LoadName
                // comes last.
                Assert.Equal("\"DocID\",\"ET_ThreadID\",\"ET_ThreadIndex\",\"ET_Inclusive\",\"ET_SentDate\",\"ET_From\",\"ET_To\",\"ET_Attachments\",\"ET_LoadName\"", lines[0]);
                // Splitting on commas works only because no value here contains one.
                var fields = lines[1].Split(',');
                Assert.Equal("\"DOC1\"", fields[0]);
                // T{0:D4} pads 12 to T0012, and the thread index's leading id takes the same
                // format.
                Assert.Equal("\"T0012\"", fields[1]);
                Assert.Equal("\"T0012.1.2\"", fields[2]);
                // Inclusive false is written as N.
                Assert.Equal("\"N\"", fields[3]);
                // Date only. The expected text is built the same way, so the date separator
                // follows the current culture.
                Assert.Equal("\"" + new DateTime(2015, 3, 3).ToString("MM/dd/yyyy") + "\"", fields[4]);
                Assert.Equal("\"Alice Smith [alice@example.com]\"", fields[5]);
                // A named entry is written "Name [address]" and an address-only entry as the
                // address; the entry with neither is dropped. The entries are reordered so ann's
                // comes before Bob's.
                Assert.Equal("\"ann@example.com;Bob Jones [bob@example.com]\"", fields[6]);
                Assert.Equal("\"budget.xlsx;notes.txt\"", fields[7]);
                Assert.Equal("\"load1\"", fields[8]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IndexRebuildNamesTheIndexOnItsTable()
        {
            var database = new RecordingDatabase();
            // FinishDeduplication sends this single rebuild and no other statement.
            new ZalsaRen.Analytics.EmailThreading.Repositories.MessageRepository(database).FinishDeduplication();
            Assert.Equal(new[] { "ALTER INDEX [index_messages_groupid] ON [Threading].[messages] REBUILD" }, database.NonQueries);
        }

        /// <summary>
        /// Records non-queries and throws on every other call, so any other database use fails the
        /// test.
        /// </summary>
        private sealed class RecordingDatabase : IXVARO.Analytics.Common.Database.IDatabase
        {
            public List<string> NonQueries { get; } = new List<string>();
            public System.Data.SqlClient.SqlConnection CreateConnection() => throw new NotSupportedException();
            public IList<T> ExecuteCollection<T>(string query, IXVARO.Analytics.Common.Database.ResultParser<T> transformer, System.Data.CommandType commandType, params System.Data.SqlClient.SqlParameter[] parameters) => throw new NotSupportedException();
            public IList<T> ExecuteCollection<T>(string query, System.Data.CommandType commandType, params System.Data.SqlClient.SqlParameter[] parameters) => throw new NotSupportedException();
            public IList<T> ExecuteCollection<T>(IXVARO.Analytics.Common.Database.Query<T> query) => throw new NotSupportedException();
            public T ExecuteScalar<T>(string query, IXVARO.Analytics.Common.Database.ResultParser<T> transformer, System.Data.CommandType commandType, params System.Data.SqlClient.SqlParameter[] parameters) => throw new NotSupportedException();
            public T ExecuteScalar<T>(string query, System.Data.CommandType commandType, params System.Data.SqlClient.SqlParameter[] parameters) => throw new NotSupportedException();
            public int ExecuteNonQuery(string query, System.Data.CommandType commandType, params System.Data.SqlClient.SqlParameter[] parameters)
            {
                NonQueries.Add(query);
                return 0;
            }
        }

        /// <summary>
        /// Name matches come from the given dictionary; the inference methods do nothing.
        /// </summary>
        private sealed class MemoryNameRepository : INameRepository
        {
            private readonly Dictionary<int, HashSet<int>> _matches;
            public MemoryNameRepository(Dictionary<int, HashSet<int>> matches) { _matches = matches; }
            public Dictionary<int, HashSet<int>> GetNameMatches() => _matches;
            public IList<string> GetAddressesWithMultipleNames() => new List<string>();
            public void MatchNamesWithSameEmailAddress(string address) { }
            public IList<string> GetNamesWithoutTheAddress() => new List<string>();
            public void MatchNamesForName(string name) { }
            public void DropOldInferences() { }
        }

        /// <summary>
        /// Hands out its one unit on the first call and null after that.
        /// </summary>
        private sealed class OneUnitManager : IThreadingManager
        {
            private ThreadingWorkUnit _unit;
            public OneUnitManager(IEnumerable<Message> messages) { _unit = new ThreadingWorkUnit(new List<string> { "unit" }, messages); }
            public bool Released { get; private set; }
            public ThreadingWorkUnit GetWorkUnit() { var unit = _unit; _unit = null; return unit; }
            /// <summary>
            /// Released keeps the success flag the engine reports.
            /// </summary>
            public void ReleaseWorkUnit(ThreadingWorkUnit work, bool success) { Released = success; }
            public int TotalItems => 1;
            public int ItemsThreaded => Released ? 1 : 0;
        }

        /// <summary>
        /// Keeps the inserted threads and the finished result set for the assertions.
        /// </summary>
        private sealed class MemoryThreadRepository : IThreadRepository
        {
            public List<MessageThread> Inserted { get; } = new List<MessageThread>();
            public Tuple<int, bool> Finished { get; private set; }
            public void InsertThreads(IEnumerable<MessageThread> threads, int resultSet) { Inserted.AddRange(threads); }
            public IEnumerable<string> GetSubjects() => Enumerable.Empty<string>();
            /// <summary>
            /// A fixed id, checked after threading runs.
            /// </summary>
            public int CreateResultSet(string name, DateTime timestamp) => 7;
            public void FinishResultSet(int resultSetId, bool success) { Finished = Tuple.Create(resultSetId, success); }
            public IDictionary<int, DateTime> GetThreadTimeStamps(int resultSet = -1) => new Dictionary<int, DateTime>();
            public IList<ThreadMember> GetThreadMembers(IEnumerable<string> docIds) => new List<ThreadMember>();
            public IEnumerable<int> GetFailedResultSets() => Enumerable.Empty<int>();
            public MessageThread GetThread(int threadId, int resultSet) => null;
            public bool GetDeDuplicationRequired() => false;
            public bool GetThreadingRequired() => true;
            public IList<string> GetThreadMembersForDocuments(IEnumerable<string> docIds) => new List<string>();
        }
    }
}
