/*
 * Groups duplicate email messages and records, for each message, the id of its group's master
 * message. DedupeMessages runs once per instance. It guards the work with a repository snapshot
 * and starts ParallelTaskCount worker tasks, each pulling work units from the manager until it
 * returns null. The snapshot is rolled back unless every worker finished and FinishDeduplication
 * succeeded. Within a unit, messages are grouped against the first remaining message using
 * MessagesMatch, which relies on the shared name matcher. Before each unit a worker checks the
 * license and the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static ZalsaRen.Analytics.EmailThreading.Framework;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating
{
    public class MessageDeduplicationEngine : IMessageDeduplicationEngine, ICancelableEngine
    {
        public MessageDeduplicationEngine(IDeduplicationManager manager, IMessageRepository messageRepository, INameMatchingEngine matcher)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            if (messageRepository == null) throw new ArgumentNullException("messageRepository");
            if (matcher == null) throw new ArgumentNullException("matcher");

            _manager = manager;
            _messageRepository = messageRepository;
            _matcher = matcher;
        }

        /// <summary>
        /// Defaults to three tasks per processor. The value must be positive and is fixed once
        /// DedupeMessages has started.
        /// </summary>
        public int ParallelTaskCount
        {
            get
            {
                return _parallelTaskCount;
            }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("value", "Value must be positive.");
                ThrowIfExecuted();
                _parallelTaskCount = value;
            }
        }

        /// <summary>
        /// Progress figures come straight from the manager, so they cover the work of all worker
        /// tasks.
        /// </summary>
        public float TotalItems
        {
            get
            {
                return _manager.TotalItems;
            }
        }

        public float ItemsDeduped
        {
            get
            {
                return _manager.ItemsDeduped;
            }
        }

        public bool IsCanceled { get; private set; }
        public CancellationToken CancelToken { get; set; }

        /// <summary>
        /// A snapshot left behind by an earlier, interrupted run is rolled back and removed before
        /// a new one is created, so every run starts from the pre-run state.
        /// </summary>
        public void DedupeMessages()
        {
            ThrowIfExecuted();
            _executed = true;

            if ( _messageRepository.DetectDeduplicationSnapshot() )
            {
                _messageRepository.RollbackDeduplicationSnapshot();
                _messageRepository.RemoveDeduplicationSnapshot();
            }
            _messageRepository.CreateDeduplicationSnapshot();
            

            bool deduplicationComplete = false;
            try
            {
                RunDeduplication();
                _messageRepository.FinishDeduplication();
                deduplicationComplete = true;
            }
            catch (AggregateException ex)
            {
                // A failed license check here throws a LicenseException in place of the aggregate;
                // the finally block still rolls back.
                AssertIsLicensed();
                // Cancellation exceptions inside the aggregate are marked handled and set
                // IsCanceled. If any other inner exception is present, Handle rethrows a new
                // AggregateException holding only the unhandled ones.
                ex.Handle(x =>
                              {
                                  if (x is OperationCanceledException)
                                  {
                                      IsCanceled = true;
                                      return true;
                                  }
                                  return false;
                              });
            }
            catch (OperationCanceledException)
            {
                IsCanceled = true;
            }
            finally
            {
                // Any failure or cancellation leaves deduplicationComplete false, so partial group
                // assignments are undone. The snapshot is removed in every case.
                if (!deduplicationComplete)
                {
                    _messageRepository.RollbackDeduplicationSnapshot();
                }
                _messageRepository.RemoveDeduplicationSnapshot();
            }
        }
        
        private void RunDeduplication()
        {
            // Task.WaitAll waits for every worker and reports all of their exceptions together as
            // one AggregateException.
            var tasks = new Task[ParallelTaskCount];
            for (int i = 0; i < ParallelTaskCount; i++)
            {
                tasks[i] = StartDedupingLoopTask();
            }
            Task.WaitAll(tasks);
        }

        private Task StartDedupingLoopTask()
        {
            // Because CancelToken is passed, a task canceled before it starts never runs
            // DedupingLoop and appears in WaitAll's AggregateException as a cancellation.
            return Task.Factory.StartNew(
                x => DedupingLoop(),
                TaskCreationOptions.LongRunning,
                CancelToken
            );
        }

        private void DedupingLoop()
        {
            // workUnit holds the unit currently in hand. It is reset to null after a successful
            // release, so the finally block releases, marked unsuccessful, only a unit that was
            // interrupted.
            DeduplicationWorkUnit workUnit = null;
            try
            {
                while ((workUnit = _manager.GetWorkUnit()) != null)
                {
                    AssertIsLicensed();
                    CancelToken.ThrowIfCancellationRequested();

                    // An empty unit writes nothing but is still released as successful.
                    if (workUnit.Messages.Any())
                    {
                        IList<MessageGroupIdAssignment> assignments = DedupeMessages(workUnit.Messages);
                        _messageRepository.UpdateGroupIdAssignments(assignments);
                    }
                    _manager.ReleaseWorkUnit(workUnit, true);
                    workUnit = null;
                }
            }
            finally
            {
                if (workUnit != null)
                {
                    _manager.ReleaseWorkUnit(workUnit, false);
                }
            }
        }

        private static void AssertIsLicensed()
        {
            if (!LicenseKey.IsProcessingAllowed) throw new LicenseException(typeof (MessageDeduplicationEngine));
        }

        [Conditional("DEBUG")]
        private void AssertAllMessagesWereassignedToAGroup(IEnumerable<Message> messages, int rowsUpdated)
        {
            if (rowsUpdated != messages.Count()) throw new Exception("Not all messages assigned to a group.");
        }

        /// <summary>
        /// Groups greedily: the first message left in the pool is compared with every remaining
        /// message, and all its matches form one group and leave the pool. Matching is against that
        /// first message only and is not transitive. With pool [A, B, C], where A matches C but not
        /// B, the groups are {A, C} and then {B}, even if B matches C. Every message, master
        /// included, gets exactly one assignment to its group's master id.
        /// </summary>
        private IList<MessageGroupIdAssignment> DedupeMessages(IEnumerable<Message> messages)
        {
            var duplicates = new List<MessageGroupIdAssignment>();
            var pool = messages.ToList();
            while (pool.Count > 0)
            {
                CancelToken.ThrowIfCancellationRequested();
                Message firstMessage = pool.First();
                // firstMessage matches itself by reference, so every group has at least one
                // member.
                List<Message> grouped = pool.Where(x => MessagesMatch(firstMessage, x)).ToList();
                pool.RemoveAll(grouped.Contains);
                // An existing master is a message whose GroupID already equals its own Id.
                List<Message> existingMasters = grouped.Where(m => m.GroupID.HasValue && m.GroupID.Value == m.Id).ToList();

                Message master = SelectMasterMessage(existingMasters, grouped);

                IEnumerable<MessageGroupIdAssignment> newAssignments = grouped.Select(d => new MessageGroupIdAssignment(d.Id, master.Id));
                duplicates.AddRange(newAssignments);
            }
            return duplicates;
        }

        /// <summary>
        /// All three branches pick by DocID using a stable sort, so among equal DocIDs the message
        /// earlier in the group wins. An attachment becomes master only when the group holds
        /// nothing else.
        /// </summary>
        private static Message SelectMasterMessage(List<Message> existingMasters, List<Message> messages)
        {
            // Try to use an existing master in the group with the lowest DocID that isn't an attachment
            if (existingMasters.Any(x => !x.IsAttachment))
            {
                return existingMasters.OrderBy(x => x.DocID).First(x => !x.IsAttachment);
            }
            
            // Try to use any message in group with the lowest DocID that isn't an attachment
            if (messages.Any(x => !x.IsAttachment))
            {
                return messages.OrderBy(x => x.DocID).First(x => !x.IsAttachment);
            }

            // Fallback: use any message with the lowest DocID
            return messages.OrderBy(x => x.DocID).First();
        }

        /// <summary>
        /// The largest gap between two known sent times for messages that still count as
        /// duplicates.
        /// </summary>
        private static readonly TimeSpan _matchDuration = TimeSpan.FromHours(1);
        private readonly IDeduplicationManager _manager;
        private readonly IMessageRepository _messageRepository;
        private readonly INameMatchingEngine _matcher;
        private int _parallelTaskCount = Environment.ProcessorCount*3;
        private bool _executed;

        /// <summary>
        /// Two messages sharing a non-empty ConversationIndex match at once, whatever their bodies
        /// or recipients. Otherwise the bodies, the concatenated bodies, the sender and the To, Cc
        /// and Bcc lists must all match, with names compared through the name matcher.
        /// </summary>
        private bool MessagesMatch(Message a, Message b)
        {
            if (ReferenceEquals(a, b)) return true;

            if (!String.IsNullOrEmpty(a.ConversationIndex)
                && a.ConversationIndex == b.ConversationIndex)
            {
                return true;
            }
            if (!a.Body.Equals(b.Body)) return false;
            if (a.ConcatenateAllBodies() != b.ConcatenateAllBodies()) return false;
            if (_matcher.NamesMatch(a.From, b.From) == false) return false;
            if (_matcher.NameListsMatch(a.To, b.To) == false) return false;
            if (_matcher.NameListsMatch(a.Cc, b.Cc) == false) return false;
            if (_matcher.NameListsMatch(a.Bcc, b.Bcc) == false) return false;
            // DateTime.MinValue marks an unknown sent time, and the time test is skipped if either
            // side is unknown. Duration makes the gap absolute: 10:00 against 10:45 passes, while
            // 10:00 against 11:30, a 90-minute gap, fails.
            if (a.Sent > DateTime.MinValue && b.Sent > DateTime.MinValue)
            {
                if ((a.Sent - b.Sent).Duration() > _matchDuration) return false;
            }
            return true;
        }

        [Conditional("DEBUG")]
        private static void AssertSameSubject(Message a, Message b)
        {
            if (String.Compare(a.Subject, b.Subject, StringComparison.OrdinalIgnoreCase) != 0)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Makes the engine one-shot: both DedupeMessages and the ParallelTaskCount setter fail
        /// once a run has begun.
        /// </summary>
        private void ThrowIfExecuted()
        {
            if (_executed)
            {
                throw new InvalidOperationException("Operation cannot be performed after execution begins.");
            }
        }
    }
}
