using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using OutsideIn;
using OutsideIn.Annotations;
using OutsideIn.Common;
using Xunit;
using OI = OutsideIn.OutsideIn;

namespace OutsideIn.Tests
{
    /// <summary>Starts the (stand-in) engine once for the test run: the configuration is process-wide.</summary>
    public class EngineFixture
    {
        /// <summary>
        /// One folder is shared by every test in the collection, so file names must differ between
        /// tests.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "oi-tests-" + Guid.NewGuid().ToString("N"));

        public EngineFixture()
        {
            Directory.CreateDirectory(Work);
            // The IPC method is chosen before the configuration is applied.
            OI.IPCMethodToUse = OI.IPCMethodChoices.StandardIO;
            OI.SetConfiguration(new OutsideInConfig { InstallLocation = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory) });
        }

        public string Write(string name, string content)
        {
            string path = Path.Combine(Work, name);
            // No BOM, so the file starts with the text itself: "%PDF" leads a.pdf, and byte counts
            // equal the string lengths.
            File.WriteAllText(path, content, new UTF8Encoding(false));
            return path;
        }
    }

    /// <summary>
    /// All tests in one collection share the fixture and never run in parallel with each other.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture> { }

    [Collection("engine")]
    public class OutsideInTests
    {
        private readonly EngineFixture _f;

        public OutsideInTests(EngineFixture f)
        {
            _f = f;
        }

        [Fact]
        public void StartsEngineAndIdentifiesFormats()
        {
            Assert.Equal(2024, OI.GetCoreVersion().MajorVersion);
            string txt = _f.Write("a.txt", "plain text\n");
            string pdf = _f.Write("a.pdf", "%PDF-1.4\nBT (x) Tj ET\n");
            string zip = Path.Combine(_f.Work, "a.zip");
            using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
                z.CreateEntryFromFile(txt, "a.txt");
            using (Exporter exporter = OI.NewLocalExporter())
            {
                // Format entries are single instances, so they are compared by reference.
                Assert.Same(FileFormat.FI_TEXT, exporter.Identify(new FileInfo(txt), FileIdentificationTestChoices.Extended));
                Assert.Same(FileFormat.FI_PDF, exporter.Identify(new FileInfo(pdf), FileIdentificationTestChoices.Extended));
                Assert.Same(FileFormat.FI_ZIP, exporter.Identify(new FileInfo(zip), FileIdentificationTestChoices.Extended));
            }
        }

        [Fact]
        public void ExportsWithRedactionAndHighlightAndReportsStatusAndMetrics()
        {
            string src = _f.Write("b.txt", "name: Ann\nsecret: 4711\n");
            string dst = Path.Combine(_f.Work, "b.html");
            using (Exporter exporter = OI.NewLocalExporter())
            {
                // Each setter returns the exporter, which allows chaining.
                exporter.SetSourceFile(src).SetDestinationFile(dst).SetDestinationFormat(FileFormat.FI_HTML5).SetShowHiddenText(true);
                // The arguments are top, left, width and height, in that order, as the HTML output
                // below shows.
                exporter.AddAreaHighlight(new HighlightAreaAnnotation(10, 20, 30, 40, Annotation.UnitTypeValue.Twips, new ColorInfo(255, 0, 0)));
                // The text is ASCII, so character offsets equal byte offsets. "name: Ann\n" is 10
                // characters and "secret: " is 8, so at = 18 and the redaction covers 18..22.
                int at = File.ReadAllText(src).IndexOf("4711", StringComparison.Ordinal);
                exporter.RedactText(new RedactAnnotation(at, at + 4, "R"));
                exporter.Export();

                string html = File.ReadAllText(dst);
                Assert.Contains("secret: [R]", html);
                Assert.DoesNotContain("4711", html);
                Assert.Contains("top 10 left 20 width 30 height 40 fill #FF0000", html);
                Assert.Equal(1, exporter.GetExportStatus().PageCount);
                var metrics = exporter.GetExportMetrics();
                // Metric values are converted because their boxed type is not fixed.
                Assert.Equal(new FileInfo(src).Length, Convert.ToInt64(metrics["InputBytesRead"]));
                Assert.Equal(new FileInfo(dst).Length, Convert.ToInt64(metrics["OutputBytesWritten"]));
                Assert.Equal(1, exporter.GetPageCount(FileFormat.FI_PDF));
            }
        }

        [Fact]
        public void ReadsSavesAndExportsArchiveNodes()
        {
            string zip = Path.Combine(_f.Work, "c.zip");
            using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                z.CreateEntryFromFile(_f.Write("c1.txt", "first\n"), "c1.txt");
                // The node name keeps its folder path with a forward slash. Node indexes follow
                // the order of entry creation.
                z.CreateEntryFromFile(_f.Write("c2.txt", "second\n"), "dir/c2.txt");
            }
            using (Exporter exporter = OI.NewLocalExporter())
            {
                exporter.SetSourceFile(zip);
                Assert.Equal(2, exporter.GetArchiveNodeCount());
                Assert.Equal("dir/c2.txt", exporter.GetArchiveNode(1).NodeName);
                string saved = Path.Combine(_f.Work, "c-saved.txt");
                exporter.SaveArchiveNode(0, saved);
                Assert.Equal("first\n", File.ReadAllText(saved));
                using (Exporter node = exporter.NewArchiveNodeExporter(1))
                {
                    string dst = Path.Combine(_f.Work, "c-node.txt");
                    node.SetDestinationFile(dst).SetDestinationFormat(FileFormat.FI_SEARCHTEXT);
                    node.Export();
                    Assert.Equal("second\n", File.ReadAllText(dst));
                }
            }
        }

        [Fact]
        public void OpensADocumentOnANewLinkAfterIdentifyingIt()
        {
            var txt = new FileInfo(_f.Write("d.txt", "identified, then opened\n"));
            // global:: starts name lookup at the root namespace, so OILink names the namespace.
            var link = new global::OILink.OILink(new LocalOILinkConfiguration());
            try
            {
                Assert.Equal(FileFormat.FI_TEXT.GetId(), link.FIGetFileId(txt, 0));
                var hdoc = link.DAOpenDocument(txt);
                Assert.Equal(FileFormat.FI_TEXT.GetId(), link.DAGetFileId(hdoc).NormalId);
                link.DACloseDocument(hdoc);
            }
            finally
            {
                // Runs in finally, so a failed assertion still ends the link's process.
                link.endProcess();
            }
        }

        [Fact]
        public void FormatTableAndByteBufferFollowTheProtocolRules()
        {
            // unknown codes fall back to UNMAPPEDSCCFI; known codes map back to their entry
            Assert.Same(FileFormat.UNMAPPEDSCCFI, FileFormat.ForId(-12345));
            Assert.Same(FileFormat.FI_PDF, FileFormat.ForId(FileFormat.FI_PDF.GetId()));

            // message header: one code byte and a little-endian length, read back in order
            var header = new OILinkByteBuffer(5);
            // Capacity 5 is one code byte plus a four-byte length.
            header.PutByte(191);
            header.PutInt(0x01020304);
            // Little-endian: 0x01020304 is stored lowest byte first, as 4, 3, 2, 1.
            Assert.Equal(new byte[] { 191, 4, 3, 2, 1 }, header.Buffer);
            // Reading starts from wherever Position is, so it is rewound first.
            header.Position = 0;
            Assert.Equal(191, header.GetByte());
            Assert.Equal(0x01020304, header.GetInt());

            // only Position..Limit is forwarded after a short read
            var data = new OILinkByteBuffer(8) { Limit = 3 };
            // Capacity is 8 but Limit is 3, so exactly three bytes are written. Position then
            // reaches Limit.
            var ms = new MemoryStream();
            var writer = new StreamWriter(ms);
            data.Buffer[0] = 7;
            data.WriteRemainingBytes(writer);
            Assert.Equal(new byte[] { 7, 0, 0 }, ms.ToArray());
            Assert.False(data.hasRemaining());
        }
    }
}
