using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using IXVARO.SevenZipUtils.SevenZipLib;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.Tests;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Model;
using PriviDor.QuaroVik.UfdrExtractorLibrary.Engine;
using PriviDor.QuaroVik.UfdrExtractorLibrary.Reporting;
using Xunit;

namespace PriviDor.QuaroVik.UfdrExtractorLibrary.Tests
{
    /// <summary>
    /// Each test builds its own Scratch folder, so a chunk list written by one test never feeds
    /// another.
    /// </summary>
    public class UfdrExtractorTests
    {
        private const string OwnerId = "15550000000@s.whatsapp.net";
        private static readonly CancellationToken None = CancellationToken.None;

        // As the expander does: one options object per run, pre-parse first, then each chunk.
        private static UfdrOptions Options(Scratch scratch, string chunkName = "", bool reset = false) =>
            new UfdrOptions(new UfdrFileSystem(Path.Combine(scratch.Root, "out"), Path.Combine(scratch.Root, "temp"), chunkName, reset),
                TimeZoneInfo.Utc, new List<PartyModel> { new PartyModel { Identifier = OwnerId, Name = "Owner" } },
                preParseRecordsPerSplit: 100);

        /// <summary>
        /// The reset flag starts from an empty chunk list, so the UFDR is always read before the
        /// chunks are returned.
        /// </summary>
        private static List<CellebriteChunkFile> PreParse(Scratch scratch, string ufdr = null)
        {
            using var extractor = new UfdrExtractor(true, ufdr ?? Scratch.Data("sample.ufdr"), Options(scratch, "", true));
            return extractor.PreParse(None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The sample attachments hold plain text markers, so ASCII decoding gives strings the
        /// asserts can compare.
        /// </summary>
        private static string Extracted(AttachmentModel attachment)
        {
            var stream = new MemoryStream();
            attachment.Extract(stream);
            return Encoding.ASCII.GetString(stream.ToArray());
        }

        [Fact]
        public void PreParse_SplitsTheReportIntoChunksAndKeepsThemForTheNextRun()
        {
            using var scratch = new Scratch();
            var options = Options(scratch, "", true);
            List<CellebriteChunkFile> chunks;
            using (var extractor = new UfdrExtractor(true, Scratch.Data("sample.ufdr"), options))
            {
                chunks = extractor.PreParse(None).GetAwaiter().GetResult();
                Assert.True(extractor.IsInitialized);
            }

            // With at most 100 records per split, the small sample yields one chunk per record
            // type, each numbered 00000000.
            Assert.Equal(new[] { "Call00000000", "Chat00000000", "InstantMessage00000000", "Voicemail00000000" }, chunks.Select(c => c.Name));
            Assert.All(chunks, c => Assert.Equal("356789012345678", c.Imei));
            // The options go in with UTC, and pre-parse replaces that with the report's own zone,
            // which has a one-hour base offset.
            Assert.Equal(TimeSpan.FromHours(1), options.UfdrTimeZone.BaseUtcOffset);
            // Chunks store the zone's display name, not its Id.
            Assert.All(chunks, c => Assert.Equal(options.UfdrTimeZone.DisplayName, c.UfdrTimeZoneId));
            Assert.True(File.Exists(options.FileSystem.PreParseChunkFile));
            Assert.True(File.Exists(Path.Combine(options.OutputFolder, "options.json")));
            // The report.xml unpacked into the temp folder is removed once pre-parse finishes.
            Assert.False(File.Exists(Path.Combine(options.FileSystem.TempFolder, "report.xml")));

            // A second run reads the chunk list and leaves the UFDR closed.
            using (var again = new UfdrExtractor(true, Path.Combine(scratch.Root, "gone.ufdr"), Options(scratch)))
            {
                // This path does not exist, and without the reset flag the stored chunk list is
                // returned, so the file is never opened.
                Assert.Equal(chunks.Select(c => c.Chunk.UfdrItemStart), again.PreParse(None).GetAwaiter().GetResult().Select(c => c.Chunk.UfdrItemStart));
                Assert.False(again.IsInitialized);
            }
        }

        [Fact]
        public void GetRecords_StreamsTheModelsOfEachChunkWithResolvedAttachments()
        {
            using var scratch = new Scratch();
            PreParse(scratch);

            // Attachment bytes by archive path, read while the chunk's UFDR is still open.
            var extracted = new Dictionary<string, string>();
            // Each call is its own run: a new extractor that is not initialising, given the
            // chunk's name.
            List<ICellebriteModelIdentifier> Records(string chunkName, ulong startAt = 0)
            {
                using var extractor = new UfdrExtractor(false, Scratch.Data("sample.ufdr"), Options(scratch, chunkName));
                var records = extractor.GetRecords(extractor.FindChunkByName(chunkName), None, startAt).ToList();
                foreach (var attachment in records.OfType<InstantMessageModel>().SelectMany(m => m.Attachments)
                             .Concat(records.OfType<VoiceMailModel>().Select(v => v.Recording)))
                    extracted[attachment.ArchivePath] = Extracted(attachment);
                return records;
            }

            var call = Assert.IsType<CallModel>(Records("Call00000000").Single());
            // Item offsets count across the whole UFDR, not within a chunk: call 0, chat messages
            // 1 and 2, SMS 3.
            Assert.Equal(("call-1", 0UL, OwnerId), (call.ModelId, call.UfdrItemOffset, call.PartyFrom.Identifier));
            // The UFDR's own time zone (W. Europe) does not move a time that carries an offset.
            Assert.Equal(new DateTime(2021, 3, 4, 3, 6, 7, 123), call.CellebriteDateTimeStamp.GetUtcDateTime());

            var messages = Records("Chat00000000").Cast<InstantMessageModel>().ToList();
            Assert.Equal(new[] { ("msg-1", 1UL), ("msg-2", 2UL) }, messages.Select(m => (m.ModelId, m.UfdrItemOffset)));
            Assert.Equal("Chat00000000", messages[0].ChunkName);
            var photo = messages[0].Attachments.Single();
            // The archive path keeps the backslashes used inside the report.
            Assert.Equal((UfdrResponse.Success, "JPEG-photo-bytes"), (photo.ArchiveStatus, extracted[@"files\Image\photo1.jpg"]));
            Assert.Equal(new[] { "15551234567@s.whatsapp.net" }, messages[1].PartyTo.Select(p => p.Identifier));

            // Resuming at an offset skips what was delivered before it.
            Assert.Equal(new[] { "msg-2" }, Records("Chat00000000", 2).Select(r => r.ModelId));

            var sms = Assert.IsType<InstantMessageModel>(Records("InstantMessage00000000").Single());
            // For this SMS the owner is the recipient, so PartyTo holds the owner's identifier.
            Assert.Equal(("SMS", 3UL, OwnerId), (sms.ModelCommunicationType, sms.UfdrItemOffset, sms.PartyTo.Single().Identifier));

            var voicemail = Assert.IsType<VoiceMailModel>(Records("Voicemail00000000").Single());
            Assert.Equal((UfdrResponse.Success, "AMR-voicemail-bytes"), (voicemail.Recording.ArchiveStatus, extracted[voicemail.Recording.ArchivePath]));
        }

        [Fact]
        public void GetRecord_FindsOneRecordByIdAlsoInsideChats()
        {
            using var scratch = new Scratch();
            PreParse(scratch);

            using var extractor = new UfdrExtractor(false, Scratch.Data("sample.ufdr"), Options(scratch, "Chat00000000"));
            // The id lookup ignores case: "MSG-2" finds the record "msg-2".
            var message = Assert.IsType<InstantMessageModel>(extractor.GetRecord("MSG-2", None));
            Assert.Equal(("msg-2", "Hi Alice"), (message.ModelId, message.Body));
            // An unknown id throws a plain Exception whose message contains that id.
            Assert.Contains("nope", Assert.Throws<Exception>(() => extractor.GetRecord("nope", None)).Message);

            // The same extractor switches to another chunk without being rebuilt.
            extractor.ReInitializeForChunk("Call00000000");
            Assert.IsType<CallModel>(extractor.GetRecord("call-1", None));
            Assert.Throws<ArgumentNullException>(() => extractor.InitializeFromChunk(null));

            // A chunk name missing from the pre-parse list makes the lookup throw
            // ArgumentNullException rather than return nothing.
            using var unknown = new UfdrExtractor(false, Scratch.Data("sample.ufdr"), Options(scratch, "Call00000099"));
            Assert.Throws<ArgumentNullException>(() => unknown.GetRecord("call-1", None));
        }

        [Fact]
        public void ArchiveMetaData_ZipsTheOptionsAndChunkLists()
        {
            using var scratch = new Scratch();
            PreParse(scratch);
            var zip = Path.Combine(scratch.Root, "meta.zip");
            // A stale file at the target is replaced: the zip ends up with only the three metadata
            // entries.
            File.WriteAllText(zip, "old");

            using (var extractor = new UfdrExtractor(false, Scratch.Data("sample.ufdr"), Options(scratch)))
                extractor.ArchiveMetaData(zip);

            using var archive = ZipFile.OpenRead(zip);
            // The names are sorted ordinally, so the expected order does not depend on culture.
            Assert.Equal(new[] { "CellebriteProject.json", "PreParsedChunks.json", "options.json" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            using var reader = new StreamReader(archive.GetEntry("PreParsedChunks.json").Open());
            Assert.Contains("Voicemail00000000", reader.ReadToEnd());
        }

        [Fact]
        public void ProtectedOrDamagedUfdr_StopsThePreParseWithTheArchiveError()
        {
            using var scratch = new Scratch();
            // A password-protected UFDR surfaces as an IOException whose message names the archive
            // result.
            var error = Assert.Throws<IOException>(() => PreParse(scratch, Scratch.Data("protected.ufdr")));
            Assert.Contains("IncorrectPassword", error.Message);

            var damaged = Path.Combine(scratch.Root, "damaged.ufdr");
            // A copy cut to its first 700 bytes reads as a 7-Zip data error rather than an
            // IOException.
            File.WriteAllBytes(damaged, File.ReadAllBytes(Scratch.Data("sample.ufdr")).Take(700).ToArray());
            // Each failing case gets a fresh Scratch, so no chunk list from an earlier attempt can
            // be picked up.
            using var second = new Scratch();
            Assert.Equal(OperationResult.DataError, Assert.Throws<SevenZipLibException>(() => PreParse(second, damaged)).OperationResult);
            using var third = new Scratch();
            Assert.Throws<FileNotFoundException>(() => PreParse(third, Path.Combine(scratch.Root, "missing.ufdr")));
        }

        [Fact]
        public void Counters_TallyOutcomesPerRecordType()
        {
            var preParse = new PreParseCounter(ICountReporter.CounterTypes.Chat);
            preParse.Increment(UfdrResponse.Success);
            preParse.Increment(UfdrResponse.Filtered);
            preParse.Increment(UfdrResponse.Failed);
            // Only Success counts as pre-processed; Filtered and Failed both land in
            // PreProcessFailed.
            Assert.Equal((1, 2), (preParse.PreProcess, preParse.PreProcessFailed));

            var processing = new ProcessingCounter(ICountReporter.CounterTypes.Call);
            processing.Increment(true, UfdrResponse.Success);
            processing.Increment(true, UfdrResponse.Filtered);
            processing.Increment(true, UfdrResponse.ModelEmpty);
            processing.Increment(false, UfdrResponse.Success);
            processing.Increment(false, UfdrResponse.FailedExtract);
            processing.Increment(false, UfdrResponse.ExtractingZip);
            processing.Increment(false, UfdrResponse.FailedWrite);
            processing.Increment(false, UfdrResponse.FailedHashing);
            processing.Increment(false, UfdrResponse.Exception);
            // Nine increments yield eight counts after the type name, so two of the outcomes share
            // the slot that shows 2.
            Assert.Equal("Call(1,1,1,1,1,2,1,1)", processing.ToString());
        }
    }
}
