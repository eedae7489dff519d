/*
 * Decides whether two names or two name lists refer to the same people, and rebuilds the stored
 * name-match data those decisions rely on. InferNameMatches clears old inferences, then asks the
 * repository to match names sharing an address and names sharing a full name, one item at a time.
 * It updates counters that can be read for progress. NamesMatch treats equal names as matching and
 * otherwise looks them up in a table loaded from the repository on first use, which several
 * threads may request at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
    public class NameMatchingEngine : INameMatchingEngine, ICancelableEngine
    {
        public NameMatchingEngine(INameRepository repository)
        {
            if (repository == null) throw new ArgumentNullException("repository");
            _repository = repository;
        }

        public bool IsCanceled { get; private set; }
        public CancellationToken CancelToken { get; set; }

        public int NamesToMatchByNameCount
        {
            get
            {
                return _namesToMatchByNameCount;
            }
        }

        public int NamesToMatchByAddressCount
        {
            get
            {
                return _namesToMatchByAddressCount;
            }
        }

        public int NamesMatchedByName
        {
            get
            {
                return _namesMatchedByName;
            }
        }

        public int NamesMatchedByAddress
        {
            get
            {
                return _namesMatchedByAddress;
            }
        }

        public bool ListContainsName(IList<NameSet> list, NameSet name)
        {
            // The cheap equality pass runs over the whole list before any match-table lookup.
            return list.Any(x => x.Equals(name)) || list.Any(x => NamesMatch(x, name));
        }

        /// <summary>
        /// Lists of different length never match. Names present in both lists are removed first.
        /// Each leftover must then match at least one leftover on the other side, without
        /// one-to-one pairing. For example, [X, Y] against [X, Z] drops X and then matches only if
        /// Y and Z match. Two empty lists match.
        /// </summary>
        public bool NameListsMatch(IList<NameSet> list1, IList<NameSet> list2)
        {
            if (list1.Count != list2.Count) return false;
            var names1 = new HashSet<NameSet>(list1);
            var names2 = new HashSet<NameSet>();
            foreach (NameSet name in list2)
            {
                if (!names1.Remove(name)) names2.Add(name);
            }
            if (
                names1.Any(x => names2.Any(y => NamesMatch(x, y))==false) 
                ||
                names2.Any(y => names1.Any(x => NamesMatch(x, y))==false) 
                ) return false;

            return true;
        }

        /// <summary>
        /// Only name1's row is consulted, so the answers for (a, b) and (b, a) agree only if the
        /// stored pairs run both ways.
        /// </summary>
        public bool NamesMatch(NameSet name1, NameSet name2)
        {
            if (name1.Equals(name2)) return true;
            if (_matches == null) BuildMatchTable();
            HashSet<int> row;
            return _matches.TryGetValue(name1.Id, out row) && row.Contains(name2.Id);
        }

        /// <summary>
        /// One thread wins TryEnter and loads the table. The others block on the empty lock until
        /// it exits, then loop and see the result. If the load throws, _matches stays null and a
        /// waiting thread tries again. The table is never reloaded, so matches inferred after the
        /// first lookup are not seen by this instance.
        /// </summary>
        private void BuildMatchTable()
        {
            while (_matches == null)
            {
                if (Monitor.TryEnter(_buildTableLock))
                {
                    try
                    {
                        _matches = _repository.GetNameMatches();
                    }
                    finally
                    {
                        Monitor.Exit(_buildTableLock);
                    }
                }
                else
                {
                    lock (_buildTableLock)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Cancellation is checked between steps and before each item; it sets IsCanceled and
        /// returns instead of throwing, while other exceptions propagate. Address-based matching
        /// always runs before name-based matching.
        /// </summary>
        public void InferNameMatches()
        {
            try
            {
                _repository.DropOldInferences();
                CancelToken.ThrowIfCancellationRequested();

                IList<string> namesToMatchByAddress = _repository.GetAddressesWithMultipleNames();
                // Totals are set before matching starts, so progress readers can compare them with
                // the matched counts.
                _namesToMatchByAddressCount = namesToMatchByAddress.Count;
                CancelToken.ThrowIfCancellationRequested();

                IList<string> namesToMatchByName = _repository.GetNamesWithoutTheAddress();
                _namesToMatchByNameCount = namesToMatchByName.Count;
                
                CancelToken.ThrowIfCancellationRequested();

                InferMatchesByAddress(namesToMatchByAddress);
                InferMatchesByFullName(namesToMatchByName);
            }
            catch (OperationCanceledException)
            {
                IsCanceled = true;
            }
        }

        private void InferMatchesByAddress(IEnumerable<string> namesToMatchByAddress)
        {
            foreach (string address in namesToMatchByAddress)
            {
                CancelToken.ThrowIfCancellationRequested();
                _repository.MatchNamesWithSameEmailAddress(address);
                // Interlocked keeps the increment atomic, since the counter may be read from other
                // threads while this runs.
                Interlocked.Increment(ref _namesMatchedByAddress);
            }
        }

        private void InferMatchesByFullName(IList<string> namesToMatchByName)
        {
            foreach (string name in namesToMatchByName)
            {
                CancelToken.ThrowIfCancellationRequested();
                _repository.MatchNamesForName(name);
                Interlocked.Increment(ref _namesMatchedByName);
            }
        }

        private readonly INameRepository _repository;
        private readonly object _buildTableLock = new Object();
        /// <summary>
        /// Stays null until first needed, then maps a name id to the set of ids it matches.
        /// </summary>
        private Dictionary<int, HashSet<int>> _matches;
        private int _namesToMatchByAddressCount;
        private int _namesMatchedByAddress;
        private int _namesToMatchByNameCount;
        private int _namesMatchedByName;
    }
}
