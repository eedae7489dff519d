using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading
{ 
    public class ThreadingManager : IThreadingManager
    {
        private readonly IMessageRepository _messageRepository;
        private readonly IThreadRepository _threadRepository;

        private bool _initialized = false;
        private readonly Queue<List<string>> _toDoList = new Queue<List<string>>();
        private readonly List<ThreadingWorkUnit> _workingList = new List<ThreadingWorkUnit>();

        private int _totalItems;
        private int _itemsThreaded;

        public int TotalItems => _totalItems;
        public int ItemsThreaded => _itemsThreaded;

        public ThreadingManager(IMessageRepository messageRepository, IThreadRepository threadRepository)
        {
            if (messageRepository == null) throw new ArgumentNullException(nameof(messageRepository));
            if (threadRepository == null) throw new ArgumentNullException(nameof(threadRepository));

            _messageRepository = messageRepository;
            _threadRepository = threadRepository;
        }

        public ThreadingWorkUnit GetWorkUnit()
        {
            var msgIds = GetFreshSubjectSet();
            if (msgIds == null)
                return null;

            var msgList = msgIds.SelectMany(_messageRepository.GetDistinctMessagesForSubject)
                .Where(m => !m.IsAttachment);

            var wu = new ThreadingWorkUnit(msgIds, msgList);
            lock (_workingList)
            {
                _workingList.Add(wu);
            }

            return wu;
        }

        private List<string> GetFreshSubjectSet()
        {
            lock (_toDoList)
            {
                InitializeIfNecessary();

                if (_toDoList.Count == 0)
                    return null;

                return _toDoList.Dequeue();
            }
        }

        /// <summary>
        /// Requires locked access to _toDoList.
        /// </summary>
        private void InitializeIfNecessary()
        {
            if (_initialized) return;

            GenerateToDoList();
            _initialized = true;
        }

        private void GenerateToDoList()
        {
            var subjectSets = _threadRepository.GetSubjects()
                .Select(s => s.ToLowerInvariant())
                .Distinct()
                .Select(s => new HashSet<string>{s})
                .ToDictionary(x => x.First(), y => y);

            var similarSetsByConversationIds = _messageRepository.GetSubjectsThatAppearTogether();
            foreach (var similarSet in similarSetsByConversationIds)
            {
                var unduplicatedSetMembers = FilterDuplicateSets(similarSet.Select(x => x.ToLower()), subjectSets).ToList();
                if (unduplicatedSetMembers.Count <= 1) continue;

                MergeSets(unduplicatedSetMembers, subjectSets);
            }
            AssertResultsAreSane(subjectSets);

            foreach (var subjectSet in subjectSets.Values.Distinct())
            {
                _toDoList.Enqueue(subjectSet.ToList());
            }
            _totalItems = _toDoList.Count;
        }

        /// <summary>
        /// Filter the subjects so that only one subject per subjectSets[subject] is allowed.
        /// </summary>
        private static IEnumerable<string> FilterDuplicateSets(IEnumerable<string> subjects, IDictionary<string, HashSet<string>> subjectSets)
        {
            HashSet<string> set = null;
            var setData = subjects.Where(subj => subjectSets.TryGetValue(subj, out set)).Select(subj => new { subj, set });

            var returnedSets = new HashSet<HashSet<string>>();
            foreach (var s in setData)
                if (returnedSets.Add(s.set))
                    yield return s.subj;
        }

        private static void MergeSets(IEnumerable<string> subjects, IDictionary<string, HashSet<string>> subjectSets)
        {
            var sets = subjects.Select(subj => subjectSets[subj]).ToList();
            if (sets.Count < 2) return;

            var mergedSet = new HashSet<string>();

            foreach (var hs in sets)
                foreach (var s in hs)
                {
                    subjectSets[s] = mergedSet;
                    mergedSet.Add(s);
                }
        }

        [Conditional("DEBUG")]
        private static void AssertResultsAreSane(HashSet<HashSet<string>> subjectSets)
        {
            var subDict = new Dictionary<string, HashSet<string>>();
            foreach (var ss in subjectSets)
            {
                foreach (var s in ss)
                {
                    subDict.Add(s, ss);
                }
            }
        }

        [Conditional("DEBUG")]
        private static void AssertResultsAreSane(Dictionary<string, HashSet<string>> subjectSets)
        {
            foreach (var hs in subjectSets.Values.Distinct())
            {
                foreach (var s in hs)
                {
                }
            }

            foreach (var s in subjectSets.Keys)
            {
            }
        }


        public void ReleaseWorkUnit(ThreadingWorkUnit work, bool success)
        {
            if (success)
                Interlocked.Increment(ref _itemsThreaded);
            else
                lock (_toDoList)
                {
                    _toDoList.Enqueue(work.Id);
                }

            lock (_workingList)
            {
                _workingList.Remove(work);
            }
        }
    }

    public class ThreadingWorkUnit
    {
        private readonly List<string> _id;
        private readonly Message[] _messages;

        public List<string> Id => _id;
        public Message[] Messages => _messages;

        public ThreadingWorkUnit(List<string> id, IEnumerable<Message> messages)
        {
            if (messages == null) throw new ArgumentNullException(nameof(messages));
            if (id == null) throw new ArgumentNullException(nameof(id));

            _id = id;
            _messages = messages.ToArray();

#if DEBUG
            AssertNoDuplicaeMessages();
#endif
        }

        [Conditional("DEBUG")]
        private void AssertNoDuplicaeMessages()
        {
            foreach (var m in _messages)
                _messages.Count(x => x.Id == m.Id);
        }
    }
}
