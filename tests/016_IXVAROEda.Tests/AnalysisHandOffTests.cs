using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IXVARO.Dps;
using IXVARO.FileIdentification;
using Xunit;

namespace IXVARO.Eda.Tests
{
    public class AnalysisHandOffTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "eda-analysis-" + Guid.NewGuid().ToString("N"));

        public AnalysisHandOffTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
        }

        private string MakeZip()
        {
            var path = Path.Combine(_dir, "box.zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var (entry, text) in new[] { ("a.txt", "first entry\n"), ("b.txt", "second entry\n") })
                    using (var s = zip.CreateEntry(entry).Open())
                    {
                        var data = Encoding.ASCII.GetBytes(text);
                        s.Write(data, 0, data.Length);
                    }
            return path;
        }

        private static FileExpander Expander(List<DpsDocument> found)
        {
            var expander = new FileExpander { ListingSubProcesses = SubProcessFlags.Identify | SubProcessFlags.Hash | SubProcessFlags.Expand, ExpanderProgressSize = 1 };
            expander.ExpandedBatchAvailable += (items, root) => { found.AddRange(items); return true; };
            return expander;
        }

        [Fact]
        public void A_container_is_identified_hashed_and_its_entries_handed_on()
        {
            var zip = MakeZip();
            var found = new List<DpsDocument>();
            using (var processor = DpsFileProcessorFactory.Create(Expander(found), SubProcessFlags.Hash | SubProcessFlags.Expand, 1 << 20))
            {
                var doc = processor.AnalyzeDocument(new DpsDocument(zip) { Size = new FileInfo(zip).Length });

                Assert.Equal(FileCategory.Pk, doc.FileCat);
                Assert.Equal(Md5(File.ReadAllBytes(zip)), doc.Md5);
                Assert.True(doc.AppliedProcesses.HasFlag(SubProcessFlags.Expand));
            }

            Assert.Equal(new[] { "a.txt", "b.txt" }, found.Select(d => d.FileTitle));
            Assert.Equal(new[] { Md5(Encoding.ASCII.GetBytes("first entry\n")), Md5(Encoding.ASCII.GetBytes("second entry\n")) }, found.Select(d => d.Md5));
        }

        [Fact]
        public void A_culled_container_or_expansion_left_off_is_not_expanded()
        {
            var zip = MakeZip();
            var found = new List<DpsDocument>();
            using (var processor = DpsFileProcessorFactory.Create(Expander(found), SubProcessFlags.Hash | SubProcessFlags.Expand, 1 << 20))
            {
                processor.FilterDocument = d => { d.FiltersHit |= FilterFlags.Culling; return d; };
                var doc = processor.AnalyzeDocument(new DpsDocument(zip) { Size = new FileInfo(zip).Length });
                Assert.False(doc.AppliedProcesses.HasFlag(SubProcessFlags.Expand));
            }
            using (var processor = DpsFileProcessorFactory.Create(Expander(found), SubProcessFlags.Hash, 1 << 20))
                processor.AnalyzeDocument(new DpsDocument(zip) { Size = new FileInfo(zip).Length });

            Assert.Empty(found);
            Assert.Throws<FileNotFoundException>(() =>
            {
                using (var processor = DpsFileProcessorFactory.Create(Expander(found), SubProcessFlags.Hash, 1 << 20))
                    processor.AnalyzeDocument(new DpsDocument(Path.Combine(_dir, "missing.zip")));
            });
        }
    }
}
