using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using IXVARO.SevenZipUtils.SevenZipLib;
using Newtonsoft.Json.Linq;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using Xunit;
using static PriviDor.QuaroVik.FileSystems.UfdrFile;

namespace PriviDor.QuaroVik.Tests
{
    /// <summary>
    /// Exercises UfdrFile, ReportXmlFile and CellebriteXmlFile against the sample UFDR and the
    /// report.xml kept in the test data folder.
    /// </summary>
    public class UfdrFileTests
    {
        private const string PhotoId = "11111111-2222-3333-4444-555555555555";

        /// <summary>
        /// Each test reads its own copy in the scratch folder rather than the shared data file.
        /// </summary>
        private static string CopyReport(Scratch scratch)
        {
            var path = Path.Combine(scratch.Dir("report"), "report.xml");
            File.Copy(Scratch.Data(Path.Combine("ufdr", "report.xml")), path);
            return path;
        }

        [Fact]
        public void OpenUfdr_FindsTheTaggedAttachmentAndExtractsIt()
        {
            using var scratch = new Scratch();
            var lookupDir = scratch.Dir("chunks");
            // The tagged-files lookup has to be in the chunk folder before Initialize reads it; a
            // UFDR opened without it maps no file id to a path.
            new ReportXmlFile(CopyReport(scratch)).BuildTaggedFilesLookup(scratch.Dir("temp"), lookupDir, CancellationToken.None);

            using var ufdr = new UfdrFile();
            ufdr.Initialize(Scratch.Data("sample.ufdr"), lookupDir);
            Assert.True(ufdr.IsFileOpen);

            var localPath = ufdr.LookupFileIdToLocalPath(PhotoId);
            Assert.Equal(@"files\Image\photo1.jpg", localPath);

            var found = ufdr.LocateAttachment("photo1.jpg", localPath);
            // The local path was given and found, so it is the one used; the file name is flagged
            // as present but not used.
            Assert.Equal(LocationResolutions.LocalPathPresent | LocationResolutions.LocalPathUsed | LocationResolutions.FileNamePresent, found.LocationFlags);
            Assert.Equal(@"files\Image\photo1.jpg", found.ArchiveEntry.Value.FileName);

            var stream = new MemoryStream();
            ufdr.ExtractIndex(found.ArchiveEntry.Value.Index, stream);
            Assert.Equal("JPEG-photo-bytes", Encoding.ASCII.GetString(stream.ToArray()));

            // Entry names are matched ignoring case.
            var target = Path.Combine(scratch.Root, "vm.amr");
            ufdr.ExtractFile(@"FILES\audio\VM1.AMR", target);
            Assert.Equal("AMR-voicemail-bytes", File.ReadAllText(target));
            // A name with no entry gives FileNotFoundException, not a null result.
            Assert.Throws<FileNotFoundException>(() => ufdr.ExtractFile(@"files\none.bin", target));

            ufdr.Close();
            Assert.False(ufdr.IsFileOpen);
            // After Close, extraction fails with InvalidDataException, not FileNotFoundException.
            Assert.Throws<InvalidDataException>(() => ufdr.ExtractFile("report.xml", target));
        }

        [Fact]
        public void TaggedFilesLookup_IsBuiltFromReportXmlSavedAndReloaded()
        {
            using var scratch = new Scratch();
            var report = CopyReport(scratch);
            var outDir = scratch.Dir("out");

            // With no lookup file written yet, loading gives an empty lookup instead of throwing.
            Assert.Empty(ReportXmlFile.LoadTaggedFilesLookup(outDir));

            var end = new ReportXmlFile(report).BuildTaggedFilesLookup(scratch.Dir("temp"), outDir, CancellationToken.None);
            var text = File.ReadAllText(report);
            // The returned value is the position just past the closing tag. Comparing it with a
            // character index holds only while nothing before that tag takes more than one byte.
            Assert.Equal((ulong)(text.IndexOf("</taggedFiles>", StringComparison.Ordinal) + "</taggedFiles>".Length), end);

            var lookup = ReportXmlFile.LoadTaggedFilesLookup(outDir);
            Assert.Equal(2, lookup.Count);
            // Keys are parsed GUIDs. Values keep the report's casing ("Audio"), while extraction
            // above matches "audio".
            Assert.Equal(@"files\Image\photo1.jpg", lookup[Guid.Parse(PhotoId)]);
            Assert.Equal(@"files\Audio\vm1.amr", lookup[Guid.Parse("66666666-7777-8888-9999-000000000000")]);

            // A UFDR opened without the chunk folder knows no tagged files.
            using (var ufdr = new UfdrFile())
            {
                ufdr.Initialize(Scratch.Data("sample.ufdr"));
                Assert.Equal("", ufdr.LookupFileIdToLocalPath(PhotoId));
                // An id that is not a GUID also gives an empty string rather than an exception.
                Assert.Equal("", ufdr.LookupFileIdToLocalPath("not-a-guid"));
            }

            // A lookup file holding JSON null loads as empty, but malformed JSON throws.
            File.WriteAllText(ReportXmlFile.GetTaggedFilesLookupPath(outDir), "null");
            Assert.Empty(ReportXmlFile.LoadTaggedFilesLookup(outDir));
            File.WriteAllText(ReportXmlFile.GetTaggedFilesLookupPath(outDir), "{ broken");
            Assert.ThrowsAny<Exception>(() => ReportXmlFile.LoadTaggedFilesLookup(outDir));

            // No taggedFiles section: nothing is written and 0 comes back.
            var bare = Path.Combine(scratch.Root, "bare.xml");
            File.WriteAllText(bare, "<project><decodedData /></project>");
            var bareOut = scratch.Dir("bare");
            Assert.Equal(0UL, new ReportXmlFile(bare).BuildTaggedFilesLookup(scratch.Dir("temp2"), bareOut, CancellationToken.None));
            Assert.False(File.Exists(ReportXmlFile.GetTaggedFilesLookupPath(bareOut)));
            // The constructor checks that the report exists, before any build is attempted.
            Assert.Throws<FileNotFoundException>(() => new ReportXmlFile(Path.Combine(scratch.Root, "none.xml")));
        }

        [Fact]
        public void LocateAttachment_TriesEachPathInTurnAndFlagsWhatItTried()
        {
            using var ufdr = new UfdrFile();
            // Locating before Initialize throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ufdr.LocateAttachment("photo1.jpg"));
            ufdr.Initialize(Scratch.Data("sample.ufdr"));

            // The arguments are file name, local path and extracted path. The two paths are tried
            // first and both miss, so the file name, given here as a full archive path, is what
            // matches.
            var byName = ufdr.LocateAttachment(@"files\Image\photo1.jpg", @"files\gone.jpg", @"files\other.jpg");
            Assert.Equal(LocationResolutions.LocalPathPresent | LocationResolutions.LocalPathMissing
                         | LocationResolutions.ExtractedPathPresent | LocationResolutions.ExtractedPathMissing
                         | LocationResolutions.FileNamePresent | LocationResolutions.FileNameUsed, byName.LocationFlags);
            Assert.Equal(@"files\Image\photo1.jpg", byName.ArchiveEntry.Value.FileName);

            // A bare file name is not searched for across folders here, so it finds nothing.
            var none = ufdr.LocateAttachment("photo1.jpg");
            Assert.Null(none.ArchiveEntry);
            Assert.Equal(LocationResolutions.FileNamePresent | LocationResolutions.FileNameMissing, none.LocationFlags);

            // Recordings fall back to the known media folders by bare file name.
            var recording = ufdr.LocateAttachment("vm1.amr", algorithm: CellebriteFileLookupAlgorithms.Recording);
            Assert.Equal(@"files\Audio\vm1.amr", recording.ArchiveEntry.Value.FileName);
            Assert.True(recording.LocationFlags.HasFlag(LocationResolutions.KnownLocationsUsed));

            var unknown = ufdr.LocateAttachment("nothing.amr", algorithm: CellebriteFileLookupAlgorithms.Recording);
            Assert.Null(unknown.ArchiveEntry);
            Assert.True(unknown.LocationFlags.HasFlag(LocationResolutions.KnownLocationsMissing));

            // A name Windows cannot hold, or a given extracted path, skips the folder search.
            Assert.False(ufdr.LocateAttachment("vm1?.amr", algorithm: CellebriteFileLookupAlgorithms.Recording).LocationFlags.HasFlag(LocationResolutions.KnownLocationsUsed));
            // vm1.amr does exist under files\Audio, yet the given extracted path that misses stops
            // the lookup there.
            Assert.Null(ufdr.LocateAttachment("vm1.amr", null, @"files\x.amr", CellebriteFileLookupAlgorithms.Recording).ArchiveEntry);
        }

        [Fact]
        public void PreParse_SplitsEachSectionIntoChunkFilesAndWritesTheReportMetadata()
        {
            using var scratch = new Scratch();
            var outDir = scratch.Dir("out");
            var reportXml = new CellebriteXmlFile(CopyReport(scratch), scratch.Dir("temp"), outDir, ParsingFilters.All, 2, 1024 * 1024);

            // The argument is the item maximum per chunk. This sample stays below 100, so each
            // section gives a single chunk.
            reportXml.PreParseReportXml(100, CancellationToken.None).GetAwaiter().GetResult();

            var chunks = reportXml.CellebriteChunkFiles;
            // Chunk names are the model type followed by an eight-digit sequence number.
            Assert.Equal(new[] { "Call00000000", "Chat00000000", "InstantMessage00000000", "Voicemail00000000" }, chunks.Keys.ToArray());
            // Item numbers run on across sections; a chat counts its messages.
            Assert.Equal(new ulong[] { 0, 1, 3, 4 }, chunks.Values.Select(c => c.Chunk.UfdrItemStart).ToArray());
            // Each start is the previous start plus its count: 0+1=1, 1+2=3, 3+1=4.
            Assert.Equal(new ulong[] { 1, 2, 1, 1 }, chunks.Values.Select(c => c.Chunk.ItemCount).ToArray());

            var chat = chunks["Chat00000000"];
            Assert.Equal(CellebriteFormat.ModelTypes.Chat, chat.ModelType);
            Assert.False(chat.Chunk.Failed);
            Assert.Equal(Path.Combine(outDir, "Chat00000000.xml"), chat.FilePath);
            var chatXml = XDocument.Load(chat.FilePath).Root;
            Assert.Equal("Chat", chatXml.Attribute("type").Value);
            Assert.Equal("chat-1", chatXml.Elements().Single().Attribute("id").Value);
            // The recorded chunk size equals the byte length of the written file.
            Assert.Equal((ulong)new FileInfo(chat.FilePath).Length, chat.Chunk.ChunkXmlFileSize);

            var meta = reportXml.MetaData;
            Assert.Equal("Test Phone", (string)meta.Single(m => m.ContainsKey("project"))["project"][0]["projectName"]);
            Assert.Equal("356789012345678", (string)meta.Single(m => m.ContainsKey("metadata - Device Info"))["metadata - Device Info"][0]["IMEI"]);
            Assert.Equal("W. Europe Standard Time", (string)meta.Single(m => m.ContainsKey("metadata - Extraction Data"))["metadata - Extraction Data"][0]["Time zone settings (ID)"]);
            var written = JArray.Parse(File.ReadAllText(Path.Combine(outDir, "CellebriteProject.json")));
            Assert.Equal(4, written.Count);
            Assert.Equal(4, ((JObject)written[3]["decodedDataFiles"][0]).Count);
            // Pre-parsing also writes the tagged-files lookup into the output folder.
            Assert.True(File.Exists(ReportXmlFile.GetTaggedFilesLookupPath(outDir)));
        }

        [Fact]
        public void PreParse_SplitsLongSectionsHonoursFiltersAndFindsMarkersAcrossReadChunks()
        {
            using var scratch = new Scratch();
            // Lines end in \r\n; the line count at the end counts only the '\n' characters.
            var report = new StringBuilder("<project>\r\n<decodedData>\r\n<modelType type=\"Call\">\r\n");
            for (var i = 1; i <= 4; i++)
                report.Append($"<model type=\"Call\" id=\"call-{i}\"><field name=\"Source\"><value><![CDATA[Phone]]></value></field></model>\r\n");
            report.Append("</modelType>\r\n<modelType type=\"Chat\">\r\n</modelType>\r\n</decodedData>\r\n</project>\r\n");
            var path = Path.Combine(scratch.Root, "report.xml");
            File.WriteAllText(path, report.ToString());

            // Only calls are wanted; a chunk closes once it holds more than the maximum, and the
            // section markers are found even with a 7-byte read-ahead.
            var outDir = scratch.Dir("out");
            var calls = new CellebriteXmlFile(path, scratch.Dir("temp"), outDir, ParsingFilters.CallLogs, 1, 7);
            calls.PreParseReportXml(1, CancellationToken.None).GetAwaiter().GetResult();
            // With a maximum of 1, a chunk closes only after its second call: call-1 and call-2,
            // then call-3 and call-4. So the second chunk starts at item 2.
            Assert.Equal(new[] { "Call00000000", "Call00000001" }, calls.CellebriteChunkFiles.Keys.ToArray());
            Assert.Equal(new ulong[] { 0, 2 }, calls.CellebriteChunkFiles.Values.Select(c => c.Chunk.UfdrItemStart).ToArray());
            Assert.Equal(new[] { "call-3", "call-4" },
                XDocument.Load(calls.CellebriteChunkFiles["Call00000001"].FilePath).Root.Elements().Select(e => e.Attribute("id").Value).ToArray());

            // A section that is not in the report gives no chunk.
            var voicemails = new CellebriteXmlFile(path, scratch.Dir("temp2"), scratch.Dir("out2"), ParsingFilters.VoiceMail, 1, 1024);
            voicemails.PreParseReportXml(1, CancellationToken.None).GetAwaiter().GetResult();
            Assert.Empty(voicemails.CellebriteChunkFiles);

            var zero = new CellebriteXmlFile(path, scratch.Dir("temp3"), scratch.Dir("out3"), ParsingFilters.CallLogs, 1, 1024);
            // A maximum of 0 is rejected. GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException, so its type can be asserted.
            Assert.Throws<ArgumentException>(() => zero.PreParseReportXml(0, CancellationToken.None).GetAwaiter().GetResult());

            // The token is cancelled before pre-parsing starts. ThrowsAny also accepts
            // TaskCanceledException.
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            var stopped = new CellebriteXmlFile(path, scratch.Dir("temp4"), scratch.Dir("out4"), ParsingFilters.All, 1, 1024);
            Assert.ThrowsAny<OperationCanceledException>(() => stopped.PreParseReportXml(1, cancelled.Token).GetAwaiter().GetResult());

            Assert.Equal(report.ToString().Count(c => c == '\n'), new ParallelLineCounter(path, 100, 64, 2).CountLinesAsync(CancellationToken.None).Result);
            // A missing file gives -1 instead of an exception.
            Assert.Equal(-1, new ParallelLineCounter(Path.Combine(scratch.Root, "none"), 100, 64, 2).CountLinesAsync(CancellationToken.None).Result);
        }

        [Fact]
        public void PreParse_KeepsRecordsThatFollowEachOtherWithNothingBetween()
        {
            using var scratch = new Scratch();
            var path = Path.Combine(scratch.Root, "report.xml");
            // Self-closing records sit back to back with no whitespace between them, and each must
            // still come out as its own record.
            File.WriteAllText(path, "<project><decodedData><modelType type=\"Call\">" +
                "<model type=\"Call\" id=\"call-1\"/><model type=\"Call\" id=\"call-2\"/><model type=\"Call\" id=\"call-3\"/>" +
                "</modelType></decodedData></project>");

            var calls = new CellebriteXmlFile(path, scratch.Dir("temp"), scratch.Dir("out"), ParsingFilters.CallLogs, 1, 1024);
            calls.PreParseReportXml(10, CancellationToken.None).GetAwaiter().GetResult();
            Assert.Equal(new[] { "call-1", "call-2", "call-3" },
                XDocument.Load(calls.CellebriteChunkFiles.Values.Single().FilePath).Root.Elements().Select(e => e.Attribute("id").Value).ToArray());
        }

        [Fact]
        public void PreParse_KeepsAChatWithNoMessagesAndReadsCompactReportSections()
        {
            using var scratch = new Scratch();
            var path = Path.Combine(scratch.Root, "report.xml");
            // A chat whose Messages field is empty must be kept. Each metadata section is written
            // on a single line.
            File.WriteAllText(path, "<project name=\"P\">\r\n" +
                "<sourceExtractions><extractionInfo id=\"0\" /><extractionInfo id=\"1\" /></sourceExtractions>\r\n" +
                "<metadata section=\"Device Info\"><item name=\"IMEI\"><![CDATA[1]]></item><item name=\"Model\"><![CDATA[X]]></item></metadata>\r\n" +
                "<decodedData>\r\n<modelType type=\"Chat\">\r\n" +
                "<model type=\"Chat\" id=\"chat-1\"><multiModelField name=\"Messages\" /></model>\r\n" +
                "<model type=\"Chat\" id=\"chat-2\"><multiModelField name=\"Messages\"><model type=\"InstantMessage\" id=\"msg-1\" /></multiModelField></model>\r\n" +
                "</modelType>\r\n</decodedData>\r\n</project>\r\n");

            var chats = new CellebriteXmlFile(path, scratch.Dir("temp"), scratch.Dir("out"), ParsingFilters.Chats, 1, 1024);
            chats.PreParseReportXml(10, CancellationToken.None).GetAwaiter().GetResult();
            Assert.Equal(new[] { "chat-1", "chat-2" },
                XDocument.Load(chats.CellebriteChunkFiles.Values.Single().FilePath).Root.Elements().Select(e => e.Attribute("id").Value).ToArray());
            var device = chats.MetaData.Single(m => m.ContainsKey("metadata - Device Info"))["metadata - Device Info"][0];
            Assert.Equal(("1", "X"), ((string)device["IMEI"], (string)device["Model"]));
        }

        [Fact]
        public void ProtectedOrDamagedArchives_GiveTheCodesErrors()
        {
            using var scratch = new Scratch();
            var target = Path.Combine(scratch.Root, "report.xml");

            // Encrypted content lists but does not extract without the password.
            using (var ufdr = new UfdrFile())
            {
                ufdr.Initialize(Scratch.Data("protected.ufdr"));
                var error = Assert.Throws<IOException>(() => ufdr.ExtractFile("report.xml", target));
                Assert.Contains("IncorrectPassword", error.Message);
                // Entries of the protected archive are still listed and located; only reading
                // their content fails.
                var entry = ufdr.LocateAttachment(@"files\Image\photo1.jpg").ArchiveEntry.Value;
                Assert.Throws<IOException>(() => ufdr.ExtractIndex(entry.Index, new MemoryStream()));
            }

            // Damaged packed data opens but fails its extraction.
            var bytes = File.ReadAllBytes(Scratch.Data("sample.ufdr"));
            var corrupt = (byte[])bytes.Clone();
            // Only bytes 40 to 399 are flipped, leaving the start of the file intact, so the
            // archive still opens.
            for (var i = 40; i < 400; i++) corrupt[i] ^= 0x5A;
            var corruptPath = Path.Combine(scratch.Root, "corrupt.ufdr");
            File.WriteAllBytes(corruptPath, corrupt);
            using (var ufdr = new UfdrFile())
            {
                ufdr.Initialize(corruptPath);
                Assert.Throws<InvalidDataException>(() => ufdr.ExtractFile("report.xml", target));
            }

            // A cut-off archive does not open, and nothing is left open.
            var truncatedPath = Path.Combine(scratch.Root, "truncated.ufdr");
            // Keeping just the first 700 bytes cuts the archive off before its end.
            File.WriteAllBytes(truncatedPath, bytes.Take(700).ToArray());
            using (var ufdr = new UfdrFile())
            {
                var error = Assert.Throws<SevenZipLibException>(() => ufdr.Initialize(truncatedPath));
                Assert.Equal(OperationResult.DataError, error.OperationResult);
                // A failed Initialize leaves the instance closed.
                Assert.False(ufdr.IsFileOpen);
                Assert.Throws<FileNotFoundException>(() => ufdr.Initialize(Path.Combine(scratch.Root, "missing.ufdr")));
                // A whitespace path is rejected with ArgumentException, while a missing file gives
                // FileNotFoundException.
                Assert.Throws<ArgumentException>(() => ufdr.Initialize(" "));
            }
        }
    }
}
