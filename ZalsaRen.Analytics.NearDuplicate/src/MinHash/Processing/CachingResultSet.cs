/*
 * Wraps another IResultSet with a bounded in-memory cache of families, so repeated lookups by hash
 * id skip the underlying result set. GetFamily first checks the id lookup under the read lock. On
 * a miss it asks the base set and stores the answer through AddFamilyToCache under the write lock.
 * Misses are stored as a one-member NullFamily so they are cached too, yet still reported as null.
 * Each cached family carries a last-access time that EvictOldMembers uses to drop the oldest
 * families once the cache is full.
 */
using System;
using System.Collections.Generic ;
using System.Linq ;
using System.Threading ;
using ZalsaRen.Analytics.NearDuplicate.Controller.Grouping ;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Processing
{
    class CachingResultSet : IResultSet
    {
        private readonly IResultSet _base;
        private readonly int _maxCapacity;
        private readonly int _evictionBatchSize;
        /// <summary>
        /// The number of entries here is the cache size checked against _maxCapacity, so it counts
        /// families, not ids.
        /// </summary>
        private readonly IDictionary<IFamily,DateTime> _accessTimes = new Dictionary<IFamily, DateTime>() ;
        /// <summary>
        /// Maps every member id of each cached family to that family, so a lookup by any member
        /// hits the same entry.
        /// </summary>
        private readonly Dictionary<int,IFamily> _lookup = new Dictionary<int, IFamily>() ;
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Stands for a hash id the base set had no family for, letting a miss be cached; callers
        /// get null instead of this object.
        /// </summary>
        class NullFamily : IFamily
        {
            private readonly int[] _ids ;
            public NullFamily(int hashId)
            {
                _ids = new[] { hashId } ;
            }

            public IEnumerator<int> GetEnumerator()
            {
                return _ids.AsEnumerable().GetEnumerator() ;
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public int MasterDocument => _ids[0] ;
        }
        public CachingResultSet(IResultSet @base, int maxCapacity,int evictionBatchSize)
        {
            _base              = @base;
            _maxCapacity       = maxCapacity;
            _evictionBatchSize = evictionBatchSize ;
        }

        public IFamily GetFamily(int hashId)
        {
            IFamily fam ;
            _lock.EnterReadLock() ;
            try
            {
                if (_lookup.TryGetValue(hashId,out fam))
                {
                    _accessTimes[fam] = DateTime.Now ;

                    return fam is NullFamily ? null : fam;
                }
            }
            finally
            {
                _lock.ExitReadLock() ;
            }

            return GetFamilyFromBase(hashId) ;
        }
        private IFamily GetFamilyFromBase(int hashId)
        {
            // A null answer is wrapped so the miss is cached under this id.
            var fam = _base.GetFamily(hashId) ?? new NullFamily(hashId);
            AddFamilyToCache(fam);

            return fam is NullFamily ? null : fam;
        }
        private void AddFamilyToCache(IFamily fam)
        {
            _lock.EnterWriteLock();
            try
            {
                // Another caller may have cached the same family between the read and the write
                // lock; returning here leaves its ids and time as they are.
                if (_accessTimes.ContainsKey(fam))
                    return;

                // Example: capacity 1000 and batch 100; adding a family while 1000 are held first
                // drops the 100 with the oldest access times, leaving 900 before this one goes in.
                if (_accessTimes.Count >= _maxCapacity)
                    EvictOldMembers();

                foreach (var id in fam)
                    _lookup[id] = fam;

                _accessTimes[fam] = DateTime.Now;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
        private void EvictOldMembers()
        {
            // ToList takes a snapshot so the dictionary can be changed inside the loop; removing
            // each member id keeps _lookup from pointing at evicted families.
            foreach (var fam in _accessTimes.OrderBy(x => x.Value)
                                            .Select(x => x.Key)
                                            .Take(_evictionBatchSize)
                                            .ToList())
            {
                _accessTimes.Remove(fam);
                foreach (var id in fam)
                    _lookup.Remove(id);
            }
        }
    }
}
