using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.DataStructures;
using IXVARO.Analytics.Common.LockFile;
using IXVARO.Analytics.Common.Processing;
using IXVARO.Analytics.Common.TextProcessing.Cleaning;
using IXVARO.Analytics.Common.TextProcessing.Segmentation;
using Xunit;

namespace IXVARO.Analytics.Common.Tests
{
    public class AnalyticsCommonTests
    {
        public class Person
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public DateTime? Born { get; set; }
        }

        [Fact]
        public void CleanersAndSegmentersNormaliseAndSplitText()
        {
            // The chain the near-duplicate engine builds: compose, lower-case, keep word characters.
            var cleaner = new SerialTextCleaner(new TextNormalizer(), new LowerCaser(), new NonWordCharacterStripper());
            Assert.Equal("cafédéjàvu_x42", cleaner.Clean("Cafe\u0301, Déjà  VU!_x 42"));

            // Unpaired surrogates and noncharacters become U+FFFD; a valid pair stays.
            Assert.Equal("a\uFFFDb\uFFFD\uD83D\uDE00", new InvalidCodePointRemover().Clean("a\uD800b\uFFFE\uD83D\uDE00"));

            var brackets = new BracketedRegionRemover(new[] { Tuple.Create('(', ')'), Tuple.Create('[', ']') });
            // Mismatched nesting removes everything from the first "(" to the last ")", leaving
            // "af".
            Assert.Equal("af", brackets.Clean("a(b[c)d]e)f"));
            // An unclosed bracket drops the rest of the text from that bracket on.
            Assert.Equal("keep ", brackets.Clean("keep (unclosed"));

            var segmenter = new RemoveNonWordEntriesSegmenter(new RemoveEmptyEntriesSegmenter(new WhitespaceSegmenter()));
            // The order of the chain matters. Whitespace splitting yields empties from double
            // spaces, which are dropped, and then "--" is dropped because it has no word
            // characters.
            Assert.Equal(new[] { "one", "two", "three", "four" }, segmenter.Segment("one  two -- three\tfour").ToArray());
        }

        [Fact]
        public void SuffixTreeFindsEverySubstringAndNothingElse()
        {
            const string source = "mississippi";
            var tree = new SuffixTree<char>(source.ToCharArray());

            // This checks all 66 substrings of the 11-character source (11 × 12 / 2).
            for (int start = 0; start < source.Length; start++)
                for (int length = 1; start + length <= source.Length; length++)
                    Assert.True(tree.Matches(source.Substring(start, length).ToCharArray()), source.Substring(start, length));

            // "ississippix" runs past the end of the source, and the others diverge partway
            // through.
            foreach (var absent in new[] { "ipx", "pim", "sss", "mm", "ississippix" })
                Assert.False(tree.Matches(absent.ToCharArray()), absent);
        }

        [Fact]
        public void LruCacheEvictsTheLeastRecentlyUsedEntry()
        {
            var cache = new LruCache<string, int>(2);
            cache.Add("a", 1);
            // The pauses keep the accesses apart in time, so the recency order is unambiguous.
            Thread.Sleep(20);
            cache.Add("b", 2);
            Thread.Sleep(20);
            int value;
            Assert.True(cache.TryGetValue("a", out value)); // touches "a", so "b" is now the oldest
            Thread.Sleep(20);
            // With capacity 2, adding "c" evicts "b", which was the least recently touched.
            cache.Add("c", 3);

            Assert.True(cache.TryGetValue("a", out value));
            Assert.Equal(1, value);
            Assert.False(cache.TryGetValue("b", out value));
            Assert.True(cache.TryGetValue("c", out value));

            cache.Add("c", 30); // an existing key keeps its value
            cache.TryGetValue("c", out value);
            Assert.Equal(3, value);
        }

        [Fact]
        public void IntegerCollectionsKeepSortedDistinctValues()
        {
            // The duplicate 3 is dropped, giving seven values. 6 is absent until it is added.
            var dense = new DenseIntegerCollection(new[] { 5, 1, 3, 2, 7, 4, 8, 3 });
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7, 8 }, dense.Select(x => x).ToArray());
            Assert.Equal(7, dense.Count);
            Assert.Contains(4, dense);
            Assert.DoesNotContain(6, dense);
            Assert.True(dense.Add(6));
            Assert.False(dense.Add(6));
            Assert.Equal(Enumerable.Range(1, 8), dense.Select(x => x).ToArray());

            var bits = new BitArrayIntegerCollection(new[] { 130, 0, 63, 64 });
            Assert.Equal(new[] { 0, 63, 64, 130 }, bits.ToArray());
            Assert.Equal(4, bits.Count);
            Assert.False(bits.Add(63));
            Assert.True(bits.Remove(64));
            Assert.False(bits.Remove(64));
            Assert.DoesNotContain(-1, bits);
            Assert.Throws<ArgumentOutOfRangeException>(() => bits.Add(-1));
            var copy = new int[4];
            // After 64 is removed, three values fill slots 1 to 3 from offset 1, and slot 0 keeps
            // its zero.
            bits.CopyTo(copy, 1);
            Assert.Equal(new[] { 0, 0, 63, 130 }, copy);
        }

        [Fact]
        public void ExclusiveLockFileAdmitsOneHolderAtATime()
        {
            // A unique directory keeps parallel runs apart. Acquire creates the file inside it.
            var path = Path.Combine(Path.GetTempPath(), "038tests-" + Guid.NewGuid().ToString("N"), "db.lock");
            using (var first = new ExclusiveLockFile(path))
            using (var second = new ExclusiveLockFile(path))
            {
                Assert.True(first.Acquire());
                Assert.True(File.Exists(path));
                Assert.False(second.Acquire());
                Assert.NotNull(second.LockedBy);

                first.Release();
                Assert.False(first.Acquired);
                Assert.True(second.Acquire());
            }
            // Disposing removes the lock file but not its directory, so the test deletes that
            // itself.
            Assert.False(File.Exists(path));
            Directory.Delete(Path.GetDirectoryName(path));
        }

        [Fact]
        public void MultiLockFileLetsSeveralReadersHoldTheLock()
        {
            var path = Path.Combine(Path.GetTempPath(), "038tests-" + Guid.NewGuid().ToString("N"), "shared.lock");
            using (var first = new MultiLockFile(path))
            using (var second = new MultiLockFile(path))
            {
                Assert.True(first.Acquire());
                Assert.True(second.Acquire());
                second.Release();
                Assert.False(second.Acquired);
                Assert.True(first.Acquired);
            }
            // Shared lock files are not asserted gone, so the directory is deleted recursively.
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void MapReduceIteratePipelineCarriesValuesAndErrors()
        {
            var handled = new ConcurrentBag<int>();
            // Input 4 throws. Because the handler returns true, 4 is recorded and produces no
            // output.
            var mapper = new Mapper<int, int>(
                Enumerable.Range(1, 10),
                x => { if (x == 4) throw new InvalidOperationException("four"); return x * x; },
                (x, e) => { handled.Add(x); return true; },
                new ConcurrencyOptions { MaxDegreeOfParallelism = 3, OutputBufferCapacity = 4 });

            // Batches of three, each reduced to its sum.
            var reducer = new Reducer<int, int>(mapper.Output,
                values => values.OrderBy(v => v).ToList().Select((v, i) => new { v, i }).GroupBy(b => b.i / 3, b => b.v),
                batch => batch.Sum(),
                (Func<int, Exception, bool>)null);

            var sums = new ConcurrentBag<int>();
            var iterator = new Iterator<int>(reducer.Output, sums.Add);

            Task.WaitAll(mapper.BeginProcessing(), reducer.BeginProcessing(), iterator.BeginProcessing());

            Assert.Equal(new[] { 4 }, handled.ToArray());
            // Worked example: the squares of 1 to 10 sum to 385, and leaving out 16 gives 369.
            Assert.Equal(Enumerable.Range(1, 10).Where(x => x != 4).Sum(x => x * x), sums.Sum());
            Assert.Equal(3, sums.Count);

            // Unhandled errors travel as faulted results and are gathered by the iterator.
            var input = new BlockingCollection<Result<int>>();
            input.Add(new Result<int>(1));
            input.Add(new Result<int>(new Exception("bad row")));
            input.CompleteAdding();
            var seen = new List<int>();
            var failing = new Iterator<int>(input, seen.Add);
            // Wait wraps the iterator's failure in an AggregateException. Only the value before
            // the faulted result reaches the action.
            var ex = Assert.Throws<AggregateException>(() => failing.BeginProcessing().Wait());
            Assert.Contains("bad row", ex.Flatten().InnerExceptions.Select(e => e.Message));
            Assert.Equal(new[] { 1 }, seen);
        }

        [Fact]
        public void SqlMapperBindsRowsToObjectsTuplesAndScalars()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            // "NAME" still binds to Name, so column matching ignores case.
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("born", typeof(DateTime));
            table.Rows.Add(7, "Ada", new DateTime(1815, 12, 10));
            // A null and a DBNull must both bind as null, including for the nullable date.
            table.Rows.Add(8, null, DBNull.Value);

            ISqlMapper mapper = new CachingSqlMapper(new SqlMapCompiler());

            using (var reader = table.CreateDataReader())
            {
                var parser = mapper.TryGetBinding<Person>(reader);
                var people = new List<Person>();
                while (reader.Read()) people.Add(parser(reader));

                Assert.Equal(new[] { 7, 8 }, people.Select(p => p.Id));
                Assert.Equal("Ada", people[0].Name);
                Assert.Equal(new DateTime(1815, 12, 10), people[0].Born);
                Assert.Null(people[1].Name);
                Assert.Null(people[1].Born);
            }

            using (var reader = table.CreateDataReader())
            {
                // The tuple and the scalar bind to the leading columns in order: (7, "Ada") and 7.
                var tuple = mapper.TryGetBinding<Tuple<int, string>>(reader);
                var scalar = mapper.TryGetBinding<int>(reader);
                reader.Read();
                Assert.Equal(Tuple.Create(7, "Ada"), tuple(reader));
                Assert.Equal(7, scalar(reader));
            }

            // A column with no matching member rejects the object mapping.
            table.Columns.Add("extra", typeof(int));
            using (var reader = table.CreateDataReader())
            {
                Assert.Throws<InvalidOperationException>(() => mapper.TryGetBinding<Person>(reader));
            }
        }
    }
}
