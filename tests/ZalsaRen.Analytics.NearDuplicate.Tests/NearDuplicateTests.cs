/*
 * Tests for the near-duplicate pipeline: Murmur3 hashing, MinHash fingerprints and scores,
 * character shingling, threshold-based grouping into clusters and families, text-code comparison,
 * MinHash grouping, and how ingestion reports failures. Each test builds its inputs in memory. The
 * private repository classes at the end implement the storage interfaces over plain collections,
 * so the engines run without a database. Tests that build a GroupingEngine or an Ingester call
 * Framework.InitializeFramework first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.Analytics.Common.TextProcessing.Cleaning;
using ZalsaRen.Analytics.NearDuplicate;
using ZalsaRen.Analytics.NearDuplicate.Controller.Grouping;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest;
using ZalsaRen.Analytics.NearDuplicate.Grouping;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Processing;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;
using Xunit;

namespace ZalsaRen.Analytics.NearDuplicate.Tests
{
    public class NearDuplicateTests
    {
        /// <summary>
        /// Report and ReportEdited differ in one word and the closing punctuation, so they act as
        /// near duplicates; Minutes shares almost no wording with either.
        /// </summary>
        private const string Report = "The quarterly report shows revenue grew by twelve percent while costs stayed flat across all regions.";
        private const string ReportEdited = "The quarterly report shows revenue grew by eleven percent while costs stayed flat across all regions!";
        private const string Minutes = "Please find attached the minutes of yesterday's board meeting about the new office lease in Boston.";

        /// <summary>
        /// BitConverter writes bytes in order as dash-separated uppercase pairs, so dropping the
        /// dashes and lowercasing gives a plain hex string; for example bytes {0x02, 0x9b} become
        /// "029b".
        /// </summary>
        private static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();

        /// <summary>The comparison MinHashProject builds: its cleaner, 5-character shingles, Murmur3, 128 values.</summary>
        private static MinHashComparison CreateComparison() =>
            new MinHashComparison(
                new SerialTextCleaner(new TextNormalizer(), new LowerCaser(), new NonWordCharacterStripper()),
                new CharacterGramShingleGenerator(5),
                new Murmur3(),
                128);

        /// <summary>
        /// Width 16 means 128-bit digests. The empty input and "hello" are checked against fixed
        /// digests with seed 0.
        /// </summary>
        [Fact]
        public void Murmur3MatchesTheReferenceX64Hash()
        {
            var murmur = new Murmur3();
            Assert.Equal(16, murmur.Width);
            Assert.Equal("00000000000000000000000000000000", Hex(murmur.GetHashCode(new byte[0], 0)));
            Assert.Equal("029bbd41b3a7d8cb191dae486a901e5b", Hex(murmur.GetHashCode(Encoding.ASCII.GetBytes("hello"), 0)));
            // Longer than one 16-byte block, so the block loop and the tail both run.
            var text = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
            // The same bytes and seed must always give the same digest.
            Assert.Equal(Hex(murmur.GetHashCode(text, 0)), Hex(murmur.GetHashCode(text, 0)));
            // Changing only the seed must change the digest, so the seed takes part in the hash.
            Assert.NotEqual(Hex(murmur.GetHashCode(text, 0)), Hex(murmur.GetHashCode(text, 1)));
        }

        [Fact]
        public void MinHashScoresNearDuplicatesHighAndUnrelatedTextsLow()
        {
            var comparison = CreateComparison();
            var report = comparison.GetFingerprint(Report);
            var edited = comparison.GetFingerprint(ReportEdited);
            var minutes = comparison.GetFingerprint(Minutes);

            // The fingerprint length equals the hash count of 128 passed in CreateComparison.
            Assert.Equal(128, report.Length);
            // Uppercasing and appending spaces must still score exactly 1, so the cleaner has to
            // remove case and whitespace differences before shingling.
            Assert.Equal(1f, comparison.Compare(report, comparison.GetFingerprint(Report.ToUpperInvariant() + "  ")));
            // One changed word alters only the shingles that overlap it. The score must therefore
            // be high but below identical.
            Assert.InRange(comparison.Compare(report, edited), 0.6f, 0.95f);
            // Unrelated texts share almost no shingles, so at most 0.1 is allowed.
            Assert.InRange(comparison.Compare(report, minutes), 0f, 0.1f);
        }

        [Fact]
        public void ShinglesStepOneCharacterAndShortTextGivesOneShingle()
        {
            // Segments come back as bytes. Decoding them with Encoding.Unicode recovers the text,
            // so the generator must encode shingles as UTF-16. Consecutive shingles start one
            // character apart.
            var shingles = new CharacterGramShingleGenerator(3).GetSegments("abcdef").Select(b => Encoding.Unicode.GetString(b)).ToArray();
            Assert.Equal(new[] { "abc", "bcd", "cde" }, shingles);
            // Text shorter than the shingle width is returned whole as a single shingle, not
            // dropped.
            Assert.Equal(new[] { "ab" }, new CharacterGramShingleGenerator(3).GetSegments("ab").Select(b => Encoding.Unicode.GetString(b)));
        }

        [Fact]
        public void GroupingEngineGroupsSimilarDocumentsIntoClustersAndFamilies()
        {
            Framework.InitializeFramework();
            // Hashes 1-3 are close (one cluster); 1 and 2 are near-identical (one family); 4 and 5
            // are similar only below the cluster threshold; 6 has no similars.
            var repository = new MemoryGroupingRepository(
                new Dictionary<string, int> { { "A", 1 }, { "B", 2 }, { "C", 3 }, { "D", 4 }, { "E", 5 }, { "F", 6 } },
                new Similar(1, 2, 97, 97),
                new Similar(2, 1, 97, 97),
                new Similar(2, 3, 85, null),
                new Similar(3, 2, 85, null),
                new Similar(4, 5, 60, 60));

            // The cluster threshold is 80 and the family threshold is 95. Tracing the data: 85
            // reaches 80 but not 95, so 2 and 3 share a cluster but not a family. 97 reaches both,
            // so 1 and 2 also share a family. 60 reaches neither, so 4 and 5 stay apart.
            var engine = new GroupingEngine(repository, 80, 95, "first", null);
            int exportId = engine.GroupDocuments();

            // 1 is the id CreateNewExport gives to the first export of a fresh repository.
            Assert.Equal(1, exportId);
            var rows = repository.Results;
            // Every hash gets a row, including 6, which has no similars.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, rows.Select(r => r.HashId).OrderBy(x => x));

            var one = rows.Single(r => r.HashId == 1);
            var two = rows.Single(r => r.HashId == 2);
            var three = rows.Single(r => r.HashId == 3);
            Assert.Equal(one.Cluster, two.Cluster);
            Assert.Equal(one.Cluster, three.Cluster);
            Assert.Equal(one.Family, two.Family);
            Assert.NotEqual(one.Family, three.Family);
            // Each family has exactly one master. The other member carries the pair's score of 97.
            Assert.True(one.IsMaster ^ two.IsMaster);
            Assert.Equal(97, (one.IsMaster ? two : one).Score);
            // 3 is alone in its family, so it must be that family's master.
            Assert.True(three.IsMaster);

            // Below the cluster threshold each document stands alone.
            var loners = rows.Where(r => r.HashId >= 4).ToList();
            // 4, 5 and 6 each get their own cluster.
            Assert.Equal(3, loners.Select(r => r.Cluster).Distinct().Count());
            Assert.All(loners, r => Assert.True(r.IsMaster));
            Assert.DoesNotContain(one.Cluster, loners.Select(r => r.Cluster));
            // DocumentSort must be unique across all rows.
            Assert.Equal(rows.Count, rows.Select(r => r.DocumentSort).Distinct().Count());

            // A cluster threshold above the family threshold is rejected when the engine is
            // constructed.
            Assert.Throws<ArgumentException>(() => new GroupingEngine(repository, 95, 80, "bad", null));
        }

        [Fact]
        public void TextRepeatedTwiceIsNotAFamilyDuplicateOfItsHalf()
        {
            // Each char becomes its UTF-16 code unit.
            ushort[] Code(string s) => s.Select(c => (ushort)c).ToArray();
            // The doubled text contains every part of its half. Its family score must still stay
            // below 100, so containment alone does not count as a full duplicate.
            var result = CompareEngine.Compare(new TCode(1, 2 * Report.Length, Code(Report + Report)), new TCode(2, Report.Length, Code(Report)), -1, 0, 0);
            Assert.True(result.FamilyScore < 100);
        }

        [Fact]
        public void StopWordsLeaveNoHashInTheTCode()
        {
            // The leading "The" must contribute nothing, so both codes match.
            Assert.Equal(TCode.GenerateTCode("quarterly report").Code, TCode.GenerateTCode("The quarterly report").Code);
        }

        [Fact]
        public void GroupingReportsARepositoryFailureInsteadOfAnEmptyResultSet()
        {
            Framework.InitializeFramework();
            // FailSimilarReads makes GetSimilarsForHash1 throw.
            var repository = new MemoryGroupingRepository(new Dictionary<string, int> { { "A", 1 } }) { FailSimilarReads = true };
            var engine = new GroupingEngine(repository, 80, 95, "failing", null);
            // The read failure must surface as an AggregateException rather than as a completed
            // export with empty rows.
            Assert.Throws<AggregateException>(() => engine.GroupDocuments());
        }

        [Fact]
        public void MinHashGroupingJoinsGroupsThroughAFingerprintOutsideTheRun()
        {
            // Fingerprint 1 is similar to 2 and 3; only 1 and 3 are grouped in this run.
            var repository = new MemoryMinHashRepository(new SimilarFingerprintRecord(1, 2, 0.9f), new SimilarFingerprintRecord(1, 3, 0.9f));
            // Documents A and C map to fingerprints 1 and 3. Only fingerprint 1 has stored
            // similars, pointing to 2 and 3.
            new MinHashGroupEngine(repository, repository).GroupDocuments("set", new[] { "A", "C" });
            // Both fingerprints must land in cluster 1.
            Assert.Equal(new[] { 1, 1 }, new[] { repository.Clusters[1], repository.Clusters[3] });
        }

        [Fact]
        public void IngestionFailsWhenTheDocumentListCannotBeRead()
        {
            Framework.InitializeFramework();
            // The iterator yields one document, then throws on the next MoveNext, so the failure
            // occurs partway through enumeration.
            IEnumerable<IDocumentInfo> Documents()
            {
                yield return new DocumentInfo("A", Report, true);
                throw new IOException("document list unreadable");
            }
            var ingester = new Ingester(new MemoryIngestionRepository(), HashType.Sha1);
            // An empty handler is attached, so the failure has to reach the caller through the
            // thrown exception.
            ingester.IngestionError += (sender, e) => { };
            var error = Assert.Throws<AggregateException>(() => ingester.IngestDocuments(Documents()));
            // Flatten merges nested AggregateExceptions, so the first inner exception is the
            // original IOException.
            Assert.IsType<IOException>(error.Flatten().InnerException);
        }

        /// <summary>
        /// Accepts any document set and reports no existing document ids.
        /// </summary>
        private sealed class MemoryIngestionRepository : IIngestionRepository
        {
            public IList<string> CreateDocSet(IList<IngestionRecord> documents) => new List<string>();
            public IEnumerable<string> GetDocumentIds() => Enumerable.Empty<string>();
        }

        /// <summary>
        /// Implements both repository interfaces, so one instance can be passed as both arguments
        /// to MinHashGroupEngine.
        /// </summary>
        private sealed class MemoryMinHashRepository : IMinHashGroupRepository, ISimilarityRepository
        {
            private readonly SimilarFingerprintRecord[] _similars;
            public MemoryMinHashRepository(params SimilarFingerprintRecord[] similars) { _similars = similars; }
            public Dictionary<int, int> Clusters { get; } = new Dictionary<int, int>();

            /// <summary>
            /// Only the first character of each id counts: "C" gives 'C' - 'A' + 1 = 3.
            /// </summary>
            public IDictionary<string, int> GetFingerprintIdsForDocuments(IEnumerable<string> docIds) => docIds.ToDictionary(d => d, d => d[0] - 'A' + 1);
            /// <summary>
            /// The inverse of the mapping above: fingerprint 3 gives "C".
            /// </summary>
            public IDictionary<string, int> GetDocumentIdsForFingerprints(IEnumerable<int> fingerprints) => fingerprints.ToDictionary(f => ((char)('A' + f - 1)).ToString(), f => f);
            /// <summary>
            /// A later assignment for the same fingerprint overwrites the earlier one.
            /// </summary>
            public void BulkSetCluster(int resultSet, IEnumerable<KeyValuePair<int, int>> assignments) { foreach (var a in assignments) Clusters[a.Key] = a.Value; }
            public int CreateResultSet(string name) => 1;
            /// <summary>
            /// No result set is ever found under a name.
            /// </summary>
            public bool TryGetResultSetId(string name, out int result) { result = -1; return false; }
            public string GetNotesForResultSet(int id) => null;
            public void SetNotesForResultSet(int id, string value) { }
            public IEnumerable<KeyValuePair<string, GroupingInfo>> GetDocumentLevelResults(int resultSet, IEnumerable<string> docIds = null) => Enumerable.Empty<KeyValuePair<string, GroupingInfo>>();
            /// <summary>
            /// Cluster ids are derived from whatever BulkSetCluster has stored so far.
            /// </summary>
            public IList<int> GetClusterIds(int resultSet) => Clusters.Values.Distinct().ToList();
            public IList<int> GetFingerprintsForCluster(int resultSet, int clusterId) => Clusters.Where(c => c.Value == clusterId).Select(c => c.Key).ToList();
            public void BulkSetFamily(int resultSet, IEnumerable<SimilarFingerprintRecord> batch) { }
            public IList<FamilyMember> GetFamilyForDocument(int resultSet, int fingerprintId) => new List<FamilyMember>();

            public IEnumerable<SimilarityRecord> GetSimilarDocuments(string id) => Enumerable.Empty<SimilarityRecord>();
            public bool HasSimilarDocuments(string id) => false;
            public bool GetIsUpToDate() => true;
            /// <summary>
            /// Only records whose BaseId matches are returned. Reverse pairs are not stored, so
            /// fingerprints 2 and 3 report none.
            /// </summary>
            public IEnumerable<SimilarFingerprintRecord> GetSimilars(int fingerprintId) => _similars.Where(s => s.BaseId == fingerprintId);
            public IEnumerable<KeyValuePair<int, IList<SimilarFingerprintRecord>>> GetSimilars(IList<int> fingerprints) =>
                fingerprints.Select(f => new KeyValuePair<int, IList<SimilarFingerprintRecord>>(f, GetSimilars(f).ToList()));
        }

        /// <summary>
        /// Serves fixed hashes and similars from memory, collects inserted export rows in Results,
        /// and numbers exports in creation order.
        /// </summary>
        private sealed class MemoryGroupingRepository : IGroupingRepository
        {
            private readonly Dictionary<string, int> _hashes;
            private readonly Similar[] _similars;
            private readonly List<ExportStat> _exports = new List<ExportStat>();

            public MemoryGroupingRepository(Dictionary<string, int> hashes, params Similar[] similars)
            {
                _hashes = hashes;
                _similars = similars;
            }

            public List<ExportResult> Results { get; } = new List<ExportResult>();

            public bool FailSimilarReads { get; set; }

            public IEnumerable<string> GetDocIds() => _hashes.Keys;

            /// <summary>
            /// An unknown document id makes the dictionary indexer throw KeyNotFoundException.
            /// </summary>
            public IEnumerable<int> GetHashesForDocIds(IEnumerable<string> docIds) => docIds.Select(d => _hashes[d]);

            public ExportStat CreateNewExport(string name, byte clusterThreshold, byte familyThreshold, int? previousResultSetId)
            {
                // Export ids start at 1 and increase by one for each export created.
                var stat = new ExportStat(_exports.Count + 1, name, clusterThreshold, familyThreshold, DateTime.Now, previousResultSetId);
                _exports.Add(stat);
                return stat;
            }

            public ResultSet GetResultSet(int id) => ResultSet.Empty;

            /// <summary>
            /// Returns null before any export exists.
            /// </summary>
            public ExportStat GetMostRecentResultSet() => _exports.LastOrDefault();

            public void InsertExportResult(ExportResult result)
            {
                // List<T> is not safe for concurrent Add, so the lock makes inserts from several
                // threads one at a time.
                lock (Results) Results.Add(result);
            }

            /// <summary>
            /// When FailSimilarReads is false, returns only the pairs whose Hash1Id matches.
            /// </summary>
            public IList<Similar> GetSimilarsForHash1(int hashId) => FailSimilarReads ? throw new InvalidOperationException("read failed") : _similars.Where(s => s.Hash1Id == hashId).ToList();

            /// <summary>
            /// Always reports that grouping is required.
            /// </summary>
            public bool IsGroupingRequired() => true;
        }
    }
}
