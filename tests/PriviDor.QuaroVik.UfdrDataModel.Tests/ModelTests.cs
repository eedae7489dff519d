using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.Tests;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Model;
using Xunit;

namespace PriviDor.QuaroVik.UfdrDataModel.Tests
{
    public class ModelTests
    {
        private const string OwnerId = "15550000000@s.whatsapp.net";
        private static readonly CancellationToken None = CancellationToken.None;
        /// <summary>
        /// One empty chunk descriptor is shared by every read in these tests.
        /// </summary>
        private static readonly CellebriteChunkFile Chunk = new CellebriteChunkFile();

        /// <summary>
        /// Uses a UTC time zone and a single owner party, which becomes the primary owner.
        /// </summary>
        private static UfdrOptions Options(Scratch scratch, ParsingFilters filters = ParsingFilters.All,
            CellebriteDateTime start = null, CellebriteDateTime end = null) =>
            new UfdrOptions(new UfdrFileSystem(scratch.Dir("out"), scratch.Dir("temp")), TimeZoneInfo.Utc,
                new List<PartyModel> { new PartyModel { Identifier = OwnerId, Name = "Owner" } }, start, end, filters);

        /// <summary>
        /// Reloads the sample report on each call and takes the first model with that id at any
        /// depth, so nested messages are found too. Matching on LocalName ignores any namespace.
        /// </summary>
        private static XElement Model(string id) =>
            XDocument.Load(Scratch.Data(Path.Combine("ufdr", "report.xml"))).Descendants()
                .First(e => e.Name.LocalName == "model" && (string)e.Attribute("id") == id);

        private static UfdrFile OpenUfdr(Scratch scratch)
        {
            var lookupDir = scratch.Dir("lookup");
            new ReportXmlFile(Scratch.Data(Path.Combine("ufdr", "report.xml"))).BuildTaggedFilesLookup(scratch.Dir("xml"), lookupDir, None);
            var ufdr = new UfdrFile();
            ufdr.Initialize(Scratch.Data("sample.ufdr"), lookupDir);
            return ufdr;
        }

        private static string Extracted(AttachmentModel attachment)
        {
            var stream = new MemoryStream();
            attachment.Extract(stream);
            return Encoding.ASCII.GetString(stream.ToArray());
        }

        [Fact]
        public void Records_BecomeModelsWithPartiesAndUtcTimestamps()
        {
            using var scratch = new Scratch();
            var options = Options(scratch);

            var call = new CallModel();
            Assert.Equal(UfdrResponse.Success, call.ReadXmlToObject(Model("call-1"), Chunk, options, None));
            Assert.Equal(new DateTime(2021, 3, 4, 3, 6, 7, 123), call.CellebriteDateTimeStamp.GetUtcDateTime());
            Assert.Equal(("Outgoing", "Outgoing", "00:01:05", "Phone"), (call.CallType, call.Direction, call.Duration, call.Source));
            // The owner party without identity takes the primary owner's.
            Assert.Equal((OwnerId, "Owner"), (call.PartyFrom.Identifier, call.PartyFrom.Name));
            Assert.Equal("15551234567", call.PartyTo.Single().Identifier);
            // One sender plus one recipient.
            Assert.Equal(2, call.GetAllParties().Count);

            var chat = new ChatModel();
            Assert.Equal(UfdrResponse.Success, chat.ReadXmlToObject(Model("chat-1"), Chunk, options, None));
            Assert.Equal(("chat-1", "WhatsApp", 2), (chat.ModelId, chat.Source, chat.Parties.Count));
            var messages = chat.Messages.Cast<InstantMessageModel>().ToList();
            Assert.Equal(new[] { "msg-1", "msg-2" }, messages.Select(m => m.ModelId));
            // The markup in the body is kept as literal text.
            Assert.Equal("Hello<br>there", messages[0].Body);
            Assert.Equal("15551234567@s.whatsapp.net", messages[0].PartyFrom.Identifier);
            // A message from the other participant is addressed to the owner.
            Assert.Equal(new[] { OwnerId }, messages[0].PartyTo.Select(p => p.Identifier));
            // A message without sender is from the owner and goes to the other participants.
            Assert.Equal(OwnerId, messages[1].PartyFrom.Identifier);
            Assert.Equal(new[] { "15551234567@s.whatsapp.net" }, messages[1].PartyTo.Select(p => p.Identifier));
            Assert.True(messages[1].DeletedState);
            Assert.Equal(new DateTime(2021, 3, 5, 10, 2, 0), messages[1].CellebriteDateTimeStamp.GetUtcDateTime());
            Assert.Equal(2, chat.GetAllParties().Count);
            var attachment = messages[0].Attachments.Single();
            Assert.Equal(("photo1.jpg", "image/jpeg", "", "11111111-2222-3333-4444-555555555555"),
                (attachment.OriginalFileName, attachment.ContentType, attachment.Title, attachment.FileId));

            var sms = new InstantMessageModel();
            Assert.Equal(UfdrResponse.Success, sms.ReadXmlToObject(Model("sms-1"), Chunk, options, None));
            Assert.Equal(("SMS", "Running late", "15551234567"), (sms.ModelCommunicationType, sms.Body, sms.PartyFrom.Identifier));
            // After reconciling with a null second argument, the SMS is addressed to the owner.
            sms.ReconcileParticipants(options, null);
            Assert.Equal(OwnerId, sms.PartyTo.Single().Identifier);

            var voicemail = new VoiceMailModel();
            Assert.Equal(UfdrResponse.Success, voicemail.ReadXmlToObject(Model("vm-1"), Chunk, options, None));
            Assert.Equal(("vm1", "00:00:12", "15551234567"), (voicemail.Name, voicemail.Duration, voicemail.PartyFrom.Identifier));
            // Without an open UFDR the file id can't be looked up, so the recording is named after
            // the voicemail.
            Assert.Equal("", voicemail.Recording.FileId);
            Assert.EndsWith("vm1.amr", voicemail.Recording.OriginalFileName);
        }

        [Fact]
        public void Attachments_AreResolvedInTheUfdrAndExtracted()
        {
            using var scratch = new Scratch();
            var options = Options(scratch);
            using var ufdr = OpenUfdr(scratch);
            options.UfdrFile = ufdr;

            var chat = new ChatModel();
            chat.ReadXmlToObject(Model("chat-1"), Chunk, options, None);
            chat.ResolveAttachmentMetadata(ufdr);
            var attachment = ((InstantMessageModel)chat.Messages[0]).Attachments.Single();
            Assert.Equal(UfdrResponse.Success, attachment.ArchiveStatus);
            // Size 16 is the byte length of "JPEG-photo-bytes".
            Assert.Equal((@"files\Image\photo1.jpg", "photo1.jpg", ".jpg", 16UL), (attachment.ArchivePath, attachment.FileName, attachment.Extension, attachment.Size));
            Assert.Equal(8, attachment.IdentityHash.Length);
            // The attachment was found by mapping its file id to a local path through the
            // tagged-files lookup.
            Assert.True(attachment.LocationFlags.HasFlag(UfdrFile.LocationResolutions.FileIdMappedToLocalPath));
            Assert.Equal("JPEG-photo-bytes", Extracted(attachment));

            // The recording is found through its file id in the tagged files.
            var voicemail = new VoiceMailModel();
            voicemail.ReadXmlToObject(Model("vm-1"), Chunk, options, None);
            voicemail.ResolveAttachmentMetadata(ufdr);
            Assert.Equal(("vm1.amr", UfdrResponse.Success), (voicemail.Recording.FileName, voicemail.Recording.ArchiveStatus));
            Assert.Equal("AMR-voicemail-bytes", Extracted(voicemail.Recording));

            var missing = new AttachmentModel { OriginalFileName = "nothing.jpg" };
            missing.ResolveArchive(ufdr);
            Assert.Equal(UfdrResponse.NotFound, missing.ArchiveStatus);
            // An attachment that is not found has index -1.
            Assert.Equal(-1, missing.Index);
            // Extracting an attachment that was never resolved throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new AttachmentModel().Extract(new MemoryStream()));
            // Resolving against a null UFDR throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => missing.ResolveArchive(null));
        }

        [Fact]
        public void Filters_SkipRecordsByTypeAndDateRange()
        {
            using var scratch = new Scratch();
            // ParsingFilters.None filters out every model type.
            var noFilters = Options(scratch, ParsingFilters.None);
            Assert.Equal(UfdrResponse.Filtered, new CallModel().ReadXmlToObject(Model("call-1"), Chunk, noFilters, None));
            Assert.Equal(UfdrResponse.Filtered, new ChatModel().ReadXmlToObject(Model("chat-1"), Chunk, noFilters, None));
            Assert.Equal(UfdrResponse.Filtered, new InstantMessageModel().ReadXmlToObject(Model("sms-1"), Chunk, noFilters, None));
            Assert.Equal(UfdrResponse.Filtered, new VoiceMailModel().ReadXmlToObject(Model("vm-1"), Chunk, noFilters, None));

            var from = new CellebriteDateTime(new DateTime(2021, 3, 5, 10, 1, 0, DateTimeKind.Utc));
            var to = new CellebriteDateTime(new DateTime(2021, 3, 6, 0, 0, 0, DateTimeKind.Utc));
            var ranged = Options(scratch, ParsingFilters.All, from, to);
            // The range includes its start. One second before the start or after the end is
            // filtered.
            Assert.False(ranged.IsContentFiltered(from));
            Assert.True(ranged.IsContentFiltered(new CellebriteDateTime(new DateTime(2021, 3, 5, 10, 0, 59, DateTimeKind.Utc))));
            Assert.True(ranged.IsContentFiltered(new CellebriteDateTime(new DateTime(2021, 3, 6, 0, 0, 1, DateTimeKind.Utc))));
            // An empty date is filtered only when a range is set.
            Assert.True(ranged.IsContentFiltered(CellebriteDateTime.Empty()));
            Assert.False(Options(scratch).IsContentFiltered(CellebriteDateTime.Empty()));

            // Records outside the range drop out; inside a chat only the message is dropped.
            Assert.Equal(UfdrResponse.Filtered, new CallModel().ReadXmlToObject(Model("call-1"), Chunk, ranged, None));
            Assert.Equal(UfdrResponse.Filtered, new VoiceMailModel().ReadXmlToObject(Model("vm-1"), Chunk, ranged, None));
            var chat = new ChatModel();
            Assert.Equal(UfdrResponse.Success, chat.ReadXmlToObject(Model("chat-1"), Chunk, ranged, None));
            Assert.Equal(new[] { "msg-1", "msg-2" }, chat.Messages.Select(m => m.ModelId));
            var early = new ChatModel();
            // The end at 10:01:30 drops msg-2 at 10:02:00 and keeps msg-1. The chat itself stays
            // and counts one filtered message.
            early.ReadXmlToObject(Model("chat-1"), Chunk, Options(scratch, ParsingFilters.All, null, new CellebriteDateTime(new DateTime(2021, 3, 5, 10, 1, 30, DateTimeKind.Utc))), None);
            Assert.Equal(("msg-1", 1), (early.Messages.Single().ModelId, early.FilteredMessageCount));
        }

        [Fact]
        public void PartiesAndOwners_AreNormalisedAndCorrected()
        {
            using var scratch = new Scratch();
            var options = new UfdrOptions(new UfdrFileSystem(scratch.Dir("out"), scratch.Dir("temp")), TimeZoneInfo.Utc,
                new List<PartyModel>
                {
                    new PartyModel { Identifier = "+1 (555) 000-0000", Name = "Owner\r\nOne" },
                    new PartyModel { Identifier = "second@example.com", Name = "Second" },
                });
            // The first owner is primary. Its identifier is reduced to digits ("+1 (555) 000-0000"
            // gives "15550000000"), and line breaks are removed from its name.
            Assert.Equal(("15550000000", "OwnerOne"), (options.PrimaryOwnerParty.Identifier, options.PrimaryOwnerParty.Name));

            PartyModel Party(string fields)
            {
                var party = new PartyModel();
                party.ReadXmlToObject(XElement.Parse($"<model type=\"Party\" id=\"p\">{fields}</model>"), Chunk, options, None);
                return party;
            }
            string F(string name, string value) => $"<field name=\"{name}\"><value><![CDATA[{value}]]></value></field>";

            // An owner given only by name takes its identifier from the owner whose name matches
            // ignoring case, but keeps the record's own casing for the name.
            var namedOwner = Party(F("Name", "second") + F("IsPhoneOwner", "true"));
            Assert.Equal(("second@example.com", "second", true), (namedOwner.Identifier, namedOwner.Name, namedOwner.IsPhoneOwner));
            // "TRUE" is accepted regardless of case, and the missing name is taken from the
            // matching owner.
            var unnamedOwner = Party(F("Identifier", "second@example.com") + F("IsPhoneOwner", "TRUE"));
            Assert.Equal("Second", unnamedOwner.Name);
            // "1" is not read as true, so this party is not an owner and gets no name.
            var stranger = Party(F("Identifier", "x@example.com") + F("IsPhoneOwner", "1"));
            Assert.Equal(("", false), (stranger.Name, stranger.IsPhoneOwner));

            // Equality compares the digits of the identifier and ignores the name: "(555)
            // 123-4567" equals "5551234567".
            Assert.Equal(new PartyModel { Identifier = "(555) 123-4567" }, new PartyModel { Identifier = "5551234567", Name = "Other" });
            // The lookup ignores case and returns the owner instance itself.
            Assert.Same(options.OwnerParties[1], options.FindOwnerByName("SECOND"));
            var participant = new PartyModel { Identifier = "Second", IsPhoneOwner = true };
            // A participant marked as owner whose identifier is an owner's name gets that owner's
            // identifier.
            Assert.Equal("second@example.com", PartyModel.MatchAndFixParticipantOwner(new HashSet<PartyModel> { participant }, options).Identifier);

            // Reading parties skips one without identifier and goes on.
            var parties = PartyModel.GetParties(XElement.Parse("<f>" +
                "<model type=\"Party\">" + F("Identifier", "a@x") + "</model>" +
                "<model type=\"Party\">" + F("Name", "nobody") + "</model>" +
                "<model type=\"Party\">" + F("Identifier", "b@x") + "</model></f>"), Chunk, options, None).ToList();
            Assert.Equal(new[] { "a@x", "b@x" }, parties.Select(p => p.Identifier));
        }

        [Fact]
        public void Options_FindChunksInThePreParsedList()
        {
            using var scratch = new Scratch();
            var options = Options(scratch);
            // With no pre-parse file, GetAllChunks throws FileNotFoundException, and GetChunk
            // without a name throws ArgumentException.
            Assert.Throws<FileNotFoundException>(() => options.GetAllChunks());
            Assert.Throws<ArgumentException>(() => options.GetChunk());

            File.WriteAllText(options.FileSystem.PreParseChunkFile, "[]");
            // An empty chunk list is rejected as invalid data.
            Assert.Throws<InvalidDataException>(() => options.GetAllChunks());

            var chunks = new[]
            {
                new CellebriteChunkFile { ModelType = CellebriteFormat.ModelTypes.Call, Chunk = new XmlChunkInfo { Name = "Call00000000", ItemCount = 3 } },
                new CellebriteChunkFile { ModelType = CellebriteFormat.ModelTypes.Chat, SequenceId = 1, Chunk = new XmlChunkInfo { Name = "Chat00000001", UfdrItemStart = 3 } },
            };
            File.WriteAllText(options.FileSystem.PreParseChunkFile, JsonConvert.SerializeObject(chunks));
            Assert.Equal(2, options.GetAllChunks().Length);
            var chat = options.GetChunk("Chat00000001");
            Assert.Equal((CellebriteFormat.ModelTypes.Chat, 3UL), (chat.ModelType, chat.Chunk.UfdrItemStart));
            // GetChunk records the name it was asked for.
            Assert.Equal("Chat00000001", options.ChunkName);
            // An unknown name gives null, not an exception.
            Assert.Null(options.GetChunk("Chat00000009"));

            // Folders are made on construction and emptied only when asked.
            var marker = Path.Combine(options.FileSystem.PreParseChunkDirectory, "keep.txt");
            File.WriteAllText(marker, "x");
            // Building the file system again on the same folders keeps existing files; only a true
            // fourth argument empties the chunk folder, and the folder itself remains.
            new UfdrFileSystem(options.OutputFolder, options.FileSystem.TempFolder);
            Assert.True(File.Exists(marker));
            new UfdrFileSystem(options.OutputFolder, options.FileSystem.TempFolder, null, true);
            Assert.False(File.Exists(marker));
            Assert.True(Directory.Exists(options.FileSystem.PreParseChunkDirectory));
        }
    }
}
