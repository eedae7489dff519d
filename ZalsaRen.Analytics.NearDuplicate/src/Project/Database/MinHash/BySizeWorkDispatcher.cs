/*
 * Hands out units of work for MinHash indexing. Each unit is a batch of not-yet-indexed
 * fingerprints of one text size, paired with every fingerprint whose size lies within the
 * similarity threshold ratio of that size. Text sizes are taken in ascending order from a queue
 * built on first use. The fingerprints are served from a cache keyed by size, which grows upward
 * as sizes rise and is trimmed at the low end once it holds too many records. All queue and cache
 * access happens inside GetUnitOfWork's lock.
 */
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using IXVARO.Analytics.Common.ExtensionMethods;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    internal class BySizeWorkDispatcher : IWorkDispatcher
    {
        /// <summary>
        /// Once the cache holds more fingerprint records than this, the sizes below the current
        /// lower bound are evicted.
        /// </summary>
        private const int MaxFingerprintCacheCount = 100000;
        /// <summary>
        /// Extra sizes read beyond the requested maximum, so the next few text sizes can usually be
        /// served without another read.
        /// </summary>
        private const int CacheReadaheadAddend = 10;
        private const int BaseFingerprintsPerWorkUnit = 100;
        private readonly IMinHashIndexingRepository _repository;
        private ConcurrentQueue<int> _textSizeQueue;
        private Queue<ComparisonSet> _comparisonSetQueue = new Queue<ComparisonSet>();
        private readonly Dictionary<int, FingerprintRecord[]> _fingerprintCache = new Dictionary<int, FingerprintRecord[]>();
        private readonly float _threshold;
        private readonly object _queueLock = new object();
        /// <summary>
        /// Starts at int.MinValue so that no request counts as a regression until the cache has
        /// been trimmed.
        /// </summary>
        private int _minCacheValue = int.MinValue;
        /// <summary>
        /// Starts at 0, so the first expansion reads sizes from 1 upward.
        /// </summary>
        private int _maxCacheValue;

        /// <summary>
        /// Constructs a <see cref="BySizeWorkDispatcher"/>.
        /// </summary>
        /// <param name="repository">Data repository for this implementation.</param>
        public BySizeWorkDispatcher(IMinHashIndexingRepository repository, float threshold)
        {
            if (repository is null)
                throw new ArgumentNullException(nameof(repository));

            _repository = repository;
            _threshold = threshold;
        }

        /// <inheritdoc />
        public ComparisonSet GetUnitOfWork()
        {
            lock (_queueLock)
            {
                if (_textSizeQueue == null)
                    CreateWorkQueues();

                // When the current batch list runs dry, the next text size is turned into work
                // units. If no sizes remain, an empty queue comes back and the method returns
                // null, which tells callers there is no more work.
                if (_comparisonSetQueue.Count == 0)
                    _comparisonSetQueue = GetMoreWorkUnits();

                if (_comparisonSetQueue.Count != 0)
                    return _comparisonSetQueue.Dequeue();
            }

            return null;
        }

        private Queue<ComparisonSet> GetMoreWorkUnits()
        {
            if (_textSizeQueue.TryDequeue(out var textSize))
            {
                var unitsOfWork = ConstructWorkUnits(textSize);
                // The Queue constructor enumerates the lazy work units at once, so the cache is
                // read and updated while the lock is still held.
                return new Queue<ComparisonSet>(unitsOfWork);
            }

            return new Queue<ComparisonSet>();
        }

        /// <inheritdoc />
        public void SubmitResults(IEnumerable<ComparisonResult> results)
        {
            // Runs outside the lock, so several callers can submit results at the same time.
            _repository.InsertResults(results);
        }

        private void CreateWorkQueues()
        {
            _textSizeQueue = new ConcurrentQueue<int>(_repository.GetUnindexedFingerprintSizes().OrderBy(x => x));
        }

        private IEnumerable<ComparisonSet> ConstructWorkUnits(int textSize)
        {
            // For example, textSize 1000 with threshold 0.8 gives a range of 800 to 1250.
            // Documents whose sizes differ by more than this ratio are not compared.
            var minTextSize = (int)Math.Floor(textSize * _threshold);
            var maxTextSize = (int)Math.Ceiling(textSize / _threshold);

            var fingerprints = GetFingerprintsInSizeRange(minTextSize, maxTextSize);

            // Only fingerprints of exactly this size that are not yet indexed become base
            // fingerprints. They are grouped in batches of 100, so 250 matches give units numbered
            // 1, 2 and 3.
            var workUnits = fingerprints
                .Where(x => x.TextSize == textSize && !x.IndexUpToDate)
                .Batch(BaseFingerprintsPerWorkUnit)
                .Select(x => x.ToList());

            var returnedItemCounter = 0;

            foreach (var item in workUnits)
            {
                yield return new ComparisonSet(textSize, ++returnedItemCounter, item, fingerprints);
            }
        }

        private IList<FingerprintRecord> GetFingerprintsInSizeRange(int minSize, int maxSize)
        {
            // When the lower bound falls below sizes already evicted, the data is read straight
            // from the repository and the cache is left untouched.
            if (minSize < _minCacheValue)
            {
                Trace.WriteLine("Cache regression event");
                return _repository.GetFingerprintsInSizeRange(minSize, maxSize);
            }

            if (maxSize > _maxCacheValue)
            {
                ExpandCache(maxSize, deletionBoundary: minSize);
            }

            return _fingerprintCache
                .Where(kvp => minSize <= kvp.Key && kvp.Key <= maxSize)
                .SelectMany(kvp => kvp.Value, (kvp, fingerprint) => fingerprint)
                .ToList();
        }

        private void ExpandCache(int targetSize, int deletionBoundary)
        {
            // We will always expand the readahead by a small value so that we don't re-read each time.

            var minSize = _maxCacheValue + 1;
            // For example, with the cache filled up to 1250 and a target of 1260, sizes 1251 to
            // 1270 are read and 1270 becomes the new maximum.
            var maxSize = targetSize + CacheReadaheadAddend;

            var fingerprints = _repository.GetFingerprintsInSizeRange(minSize, maxSize);
            AddFingerprintsToCache(fingerprints);
            Interlocked.Exchange(ref _maxCacheValue, maxSize);

            CleanUpCache(deletionBoundary);
        }

        private void AddFingerprintsToCache(IEnumerable<FingerprintRecord> newFingerprints)
        {
            var groupings = newFingerprints
                .GroupBy(rec => rec.TextSize)
                .Select(set => new { Size = set.Key, Fingerprints = set.ToArray() });

            foreach (var grouping in groupings)
            {
                // Dictionary.Add would throw on a repeated size. Each read starts just above the
                // previous maximum, so a size arrives only once.
                _fingerprintCache.Add(grouping.Size, grouping.Fingerprints);
            }
        }

        private void CleanUpCache(int deletionBoundary)
        {
            // Eviction happens only when the total record count exceeds the limit. After it, the
            // lower bound rises to the boundary, so later requests below it bypass the cache.
            if (_fingerprintCache.Sum(x => x.Value.Length) > MaxFingerprintCacheCount)
            {
                foreach (var size in _fingerprintCache.Keys.Where(x => x < deletionBoundary).ToList())
                {
                    _fingerprintCache.Remove(size);
                }

                Interlocked.Exchange(ref _minCacheValue, deletionBoundary);
            }
        }
    }
}
