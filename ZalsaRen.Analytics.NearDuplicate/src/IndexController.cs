/*
 * Supplies and scores work for the index engines. It claims, touches, releases and submits work
 * units through the repository, then expands each unit into pairs of code records. Those pairs are
 * filtered by size and scored. The records of a document set are built once, with chunk and
 * shingles, and kept in a memory cache capped by a physical-memory percentage from settings, so
 * units sharing a set reuse them. Engines call TryGetWorkUnit, GetComparisons, IsSizeCloseEnough
 * and Compare per pair, then CompleteWorkUnit or ReleaseWorkUnit.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Caching;

    using ZalsaRen.Analytics.NearDuplicate.Controller.Index;
    using ZalsaRen.Analytics.NearDuplicate.Project.Database;
    using ZalsaRen.Analytics.NearDuplicate.Properties;

    public sealed class IndexController : IIndexController
    {
        private readonly IIndexingRepository _repository;

        private readonly ObjectCache _cache;

        private readonly int _fastComparisonSizeThreshold;

        private readonly byte _familyThreshold;

        private readonly byte _clusterThreshold;

        /// <summary>
        /// Thresholds are scores out of 100 used by Compare and IsSizeCloseEnough, and a negative
        /// fastComparisonSizeThreshold turns fast comparison off. The memory cap is passed to
        /// MemoryCache as its PhysicalMemoryLimitPercentage setting.
        /// </summary>
        public IndexController(IIndexingRepository repository, byte clusterThreshold, byte familyThreshold, int fastComparisonSizeThreshold) {
            if (repository == null)
                throw new ArgumentNullException("repository");
            _repository = repository;
            _fastComparisonSizeThreshold = fastComparisonSizeThreshold;
            _familyThreshold = familyThreshold;
            _clusterThreshold = clusterThreshold;
            var percentageLimit = Settings.Default.IndexCachePhysicalMemoryLimit;
            var nameValueCollection = new System.Collections.Specialized.NameValueCollection {{
                "PhysicalMemoryLimitPercentage",
                percentageLimit.ToString(CultureInfo.InvariantCulture)
            }};
            _cache = new MemoryCache("Indexing", nameValueCollection);
        }

        /// <summary>
        /// Treats a SqlException the same as no available unit, so a database error ends the
        /// caller's loop instead of throwing.
        /// </summary>
        public bool TryGetWorkUnit(out WorkUnit aUnit) {
            try {
                aUnit = _repository.GetUnfinishedWorkUnit(TimeSpan.FromMinutes(1));
            } catch (System.Data.SqlClient.SqlException) {
                aUnit = null;
            }
            return aUnit != null;
        }

        /// <summary>
        /// Equal set ids compare records within one set; otherwise every record of the first set is
        /// paired with every record of the second.
        /// </summary>
        public IEnumerable<ComparisonRecord> GetComparisons(WorkUnit unit) {
            if (unit.Set1Id != unit.Set2Id)
                return GetDoubleUnitComparisons(unit.Set1Id, unit.Set2Id);

            return GetSingleUnitComparisons(unit.Set1Id);
        }

        public void TouchWorkUnit(int set1Id, int set2Id)
        {
            _repository.TouchWorkUnit(set1Id, set2Id);
        }

        static TCodeRecord CreateTCodeRecord(TCode code) {
            var id = code.Id;
            var chunk = new CodeChunk(code.Code);
            var shingles = new ArrayShingler(chunk);
            return new TCodeRecord(id, chunk, shingles, code.CharacterCount);
        }

        /// <summary>
        /// Yields each unordered pair once and never pairs a record with itself, so 4 records give
        /// 6 pairs. Being an iterator, it loads the set only when enumeration starts.
        /// </summary>
        IEnumerable<ComparisonRecord> GetSingleUnitComparisons(int setId) {
            var set = GetDocSet(setId);
            for (int i = 0; i < set.Length; i++) {
                for (int j = i + 1; j < set.Length; j++) {
                    yield return new ComparisonRecord(set[i], set[j]);
                }
            }
        }

        /// <summary>
        /// Builds the full cross product, so 3 and 5 records give 15 pairs; unlike the single-set
        /// case, both sets are loaded at call time.
        /// </summary>
        IEnumerable<ComparisonRecord> GetDoubleUnitComparisons(int set1Id, int set2Id) {
            var set1 = GetDocSet(set1Id);
            var set2 = GetDocSet(set2Id);
            return set1.SelectMany(x => set2, (x, y) => new ComparisonRecord(x, y));
        }

        /// <summary>
        /// Entries have no absolute expiry but can still be evicted under the memory cap and are
        /// then rebuilt from the database. If two threads load the same set, Add keeps the first
        /// entry.
        /// </summary>
        TCodeRecord[] GetDocSet(int setId) {
            var docSetKey = string.Format("{0}:DocSet", setId);
            var docSet = _cache.Get(docSetKey) as TCodeRecord[];
            if (docSet == null) {
                docSet = GetDocSetFromDatabase(setId);
                _cache.Add(docSetKey, docSet, ObjectCache.InfiniteAbsoluteExpiration);
            }
            return docSet;
        }

        TCodeRecord[] GetDocSetFromDatabase(int setId) {
            var tCodes = _repository.GetTCodesForDocSet(setId);
            // Builds records in parallel, since each code's chunk and shingles are built
            // independently.
            return tCodes.AsParallel().Select(CreateTCodeRecord).ToArray();
        }

        public Similar Compare(ComparisonRecord rec) 
        {
            var compareResult = default(CompareResult);
            // Pairs whose lengths sum to more than 128 use the shingle-based CompareEngine;
            // smaller pairs are scored by Levenshtein with the cluster threshold passed along.
            if (rec.Code1.Code.Length + rec.Code2.Code.Length > 128) {
                // Fast mode applies when the threshold is non-negative and either side reaches it:
                // with 1000, lengths 1200 and 300 are compared fast.
                var fastCompare = (_fastComparisonSizeThreshold >= 0 &&
                                   (rec.Code1.Code.Length >= _fastComparisonSizeThreshold ||
                                   rec.Code2.Code.Length >= _fastComparisonSizeThreshold));
                compareResult = CompareEngine.Compare(rec.Code1.Code, rec.Code1.Shingles,
                                                             rec.Code2.Code, rec.Code2.Shingles,
                                                             fastCompare,
                                                             _clusterThreshold,
                                                             _familyThreshold);
                // If a fast comparison yields a cluster score in the range of families, then we should
                // accept that score as a family score - saving us time
                if (fastCompare && compareResult.ClusterScore >= _familyThreshold)
                    compareResult = new CompareResult(compareResult.ClusterScore, compareResult.ClusterScore);
            } else {
                // The Levenshtein score is the cluster score and, once it reaches the family
                // threshold, also the family score. With cluster 70 and family 90, a score of 95
                // gives (95, 95) and 85 gives (85, none). A score of 60 is then dropped as below
                // the cluster threshold.
                var smallScore = (byte)CompareEngine.CompareLevenshtein(rec.Code1.Code, rec.Code1.Code.Length, rec.Code2.Code, rec.Code2.Code.Length, _clusterThreshold);
                if (smallScore >= _familyThreshold)
                    compareResult = new CompareResult(smallScore, smallScore);
                else
                    compareResult = new CompareResult(smallScore, null);
            }
            // Pairs under the cluster threshold yield null, which both engines filter out.
            if (compareResult.ClusterScore < _clusterThreshold)
                return null;
            return new Similar(rec.Code1.Id, rec.Code2.Id, compareResult.ClusterScore, compareResult.FamilyScore);
        }

        public bool IsSizeCloseEnough(ComparisonRecord rec) {
            var t1 = rec.Code1;
            var t2 = rec.Code2;
            var bestPossible = BestPossibleScore(t1.Code, t2.Code);
            var charRatio = GetSizeRatio(t1.CharacterCount, t2.CharacterCount);
            var byteRatio = GetSizeRatio(t1.Code.Length, t2.Code.Length);

            bool significantCharDifferences = charRatio <= -_clusterThreshold;
            if (significantCharDifferences) {
                return false;
            }
            // Keeps a pair only when the shorter code length is at least the cluster threshold
            // percent of the longer one: lengths 600 and 1000 give 60, which a threshold of 70
            // rejects.
            bool tooFarApart = byteRatio < _clusterThreshold;
            return !tooFarApart;
        }

        /// <summary>
        /// Gives the smaller length as a truncated percentage of the larger: 50 and 200 give 25,
        /// and zero when either chunk is empty.
        /// </summary>
        internal static byte BestPossibleScore(CodeChunk code1, CodeChunk code2) {
            var size1 = code1.Length;
            var size2 = code2.Length;
            if (size1 == 0 || size2 == 0)
                return 0;
            return (byte)(size1 <= size2 ? size1 * 100 / size2 : size2 * 100 / size1);
        }

        /// <summary>
        /// Same ratio as an int: sizes 2 and 3 give 66 after integer division, and 0 when either
        /// size is 0.
        /// </summary>
        static int GetSizeRatio(int size1, int size2) {
            if (size1 == 0 || size2 == 0)
                return 0;
            return size1 >= size2 ? size2 * 100 / size1 : size1 * 100 / size2;
        }

        public void ReleaseWorkUnit(WorkUnit aUnit) {
            _repository.ReleaseWorkUnit(aUnit);
        }

        public void CompleteWorkUnit(WorkUnit finishedUnit, List<Similar> similars)
        {
            _repository.SubmitWorkUnit(finishedUnit, similars);
        }

        /// <summary>
        /// Picks the expanded engine only for a 64-bit process on a machine with at least 4 GiB of
        /// physical memory; otherwise picks the standard one.
        /// </summary>
        public static IndexEngineType AutoSelectEngineType() {
            if (!Environment.Is64BitProcess)
                return IndexEngineType.Standard;

            var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            var totalPhysicalMemory = computerInfo.TotalPhysicalMemory;
            if (totalPhysicalMemory < 4294967296)
                return IndexEngineType.Standard;

            return IndexEngineType.Expanded;
        }

        public class ComparisonRecord {
            public readonly TCodeRecord Code1;
            public readonly TCodeRecord Code2;

            public ComparisonRecord(TCodeRecord code1, TCodeRecord code2) {
                Code1 = code1;
                Code2 = code2;
            }
        }

        /// <summary>
        /// Holds per-code data built once per document set and shared by every pair that includes
        /// the code.
        /// </summary>
        public class TCodeRecord {
            internal readonly int Id;
            internal readonly int CharacterCount;
            internal readonly CodeChunk Code;
            internal readonly ArrayShingler Shingles;

            internal TCodeRecord(int id, CodeChunk code, ArrayShingler shingles, int characterCount) {
                Id = id;
                Code = code;
                Shingles = shingles;
                CharacterCount = characterCount;
            }
        }
    }
}
