/*
 * Tests the PST reader, the MSG writer and reader, the chunked file buffer and the compressed RTF
 * codec by building files in memory and reading them back. WritePst uses PstBuilder to write a
 * one-message store to a uniquely named temp file, and the PST tests read it with
 * CustomPstReaderEngine. The MSG tests write an Email with CustomMsgWriterEngine and read the
 * bytes back, with CustomMsgReaderEngine or with the MsgReader library. Every test that writes a
 * temp file deletes it in a finally block, so a failed assertion leaves no file behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.PstMsgProcessor;
using IXVARO.PstMsgProcessor.Output;
using Xunit;
using PstBuffer = IXVARO.PstMsgProcessor.Buffer;

namespace IXVARO.PstMsgProcessor.Tests
{
    public class PstMsgProcessorTests
    {
        private const string Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20 Hello hello hello world \\b bold\\b0 caf\u00e9\\par }";

        /// <summary>
        /// Builds a store with one folder chain and one message and returns the temp path; the
        /// caller owns the file and must delete it. Each AddNode takes a node ID, a second ID that
        /// links it into the tree (the message names inbox, inbox names 0x122, and 0x122 names
        /// itself), and typed property tuples.
        /// </summary>
        private static string WritePst(bool permute)
        {
            // The message node ID reappears, little-endian, as the last four bytes of the entry ID
            // checked in ReadPst_ReadsFoldersAndMessageWithCompressedRtf.
            const uint inbox = 0x8022, message = 0x200024;
            // The two PST tests show the effect of Permute: with true the reader reports
            // EncryptionType.Compressible, and with false it reports None.
            var builder = new PstBuilder { Permute = permute };
            // The bytes 1 to 16 stored here become the middle of the message's entry ID,
            // 0102…0F10, after four zero bytes.
            builder.AddNode(0x21, 0,
                (0x0FF9, PropertyType.PtypBinary, Enumerable.Range(1, 16).Select(n => (byte)n).ToArray()),
                (0x3001, PropertyType.PtypString, "Test store"));
            // This folder has an empty name, and the message's FullPath is just "Inbox", so the
            // path leaves it out.
            builder.AddNode(0x122, 0x122, (0x3001, PropertyType.PtypString, ""));
            builder.AddNode(inbox, 0x122,
                (0x3001, PropertyType.PtypString, "Inbox"),
                (0x3602, PropertyType.PtypInteger32, 1));
            builder.AddNode(message, inbox,
                (0x001A, PropertyType.PtypString, "IPM.Note"),
                (0x0037, PropertyType.PtypString, "RE: Quarterly numbers"),
                (0x1000, PropertyType.PtypString, "Plain body"),
                (0x0C1A, PropertyType.PtypString, "Alice"),
                (0x0C1F, PropertyType.PtypString, "alice@example.com"),
                (0x0E06, PropertyType.PtypTime, new DateTime(2020, 5, 1, 12, 30, 0, DateTimeKind.Utc)),
                (0x1009, PropertyType.PtypBinary, RtfInMsgCompresserDecompresser.GetInstance().CompressRtf(Rtf)));
            // A GUID-based name keeps parallel test runs from sharing a file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pst");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        [Fact]
        public void ReadPst_ReadsFoldersAndMessageWithCompressedRtf()
        {
            var path = WritePst(permute: true);
            try
            {
                using (var reader = CustomPstReaderEngine.CreateReader(path))
                {
                    reader.ReadPst();

                    Assert.Equal(EncryptionType.Compressible, reader.EncryptionType);
                    Assert.Equal(FileType.Unicode, reader.FileType);
                    // Assert.Single fails on zero or on several messages, so this also checks that
                    // no folder or store node is read as a message.
                    var email = Assert.Single(reader.Messages);
                    Assert.Equal("RE: Quarterly numbers", email.Subject);
                    // The prefix is split off the subject "RE: Quarterly numbers", trailing space
                    // included.
                    Assert.Equal("RE: ", email.SubjectPrefix);
                    Assert.Equal("Plain body", email.Content);
                    Assert.Equal("Alice", email.From.Name);
                    Assert.Equal("alice@example.com", email.From.EmailAddress);
                    Assert.Equal(Rtf, email.RtfContent);
                    Assert.Equal(NativeBodyType.Rtf, email.BodyType);
                    Assert.Equal("Inbox", email.Folder.FullPath);
                    // The entry ID is four zero bytes, then the 16 bytes 01..10 from the store
                    // node, then message ID 0x200024 written little-endian as 24002000.
                    Assert.Equal("000000000102030405060708090A0B0C0D0E0F10" + "24002000", email.EntryId);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PstMessages_AreCountedListedAndRetrievedThroughAChunkedBuffer()
        {
            var path = WritePst(permute: false);
            try
            {
                // Chunks smaller than a page, so page reads cross chunk boundaries.
                var reader = CustomPstReaderEngine.CreateReader(new PstBuffer(path, 1000));
                // PstBuffer over 1000-byte chunks is read the same way as a path, and without
                // Permute the store reports no encoding.
                Assert.Equal(EncryptionType.None, reader.EncryptionType);
                Assert.Equal(1, reader.GetMessageCount());
                Assert.Equal("Inbox", reader.Folders.Values.Single(f => f.DisplayName == "Inbox").FullPath);

                var data = Assert.Single(reader.GetMessageDataList());
                Assert.Equal("Plain body", reader.RetrieveMessageByMessageData(data).Content);

                // With the message list cleared, the entry ID lookup cannot get the subject from
                // messages read earlier.
                reader.ClearMessages();
                Assert.Equal("RE: Quarterly numbers", reader.RetrieveMessageByEntryId(data.MessageId).Subject);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ChunkedBuffer_CopiesARangeAcrossSeveralChunks()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(path, Enumerable.Range(0, 40).Select(n => (byte)n).ToArray());
            try
            {
                // With 10-byte chunks over bytes 0..39, the range from offset 5 with length 25
                // covers bytes 5..29, so it touches chunks 0, 1 and 2. Because each byte equals
                // its offset, the result must be 5, 6, …, 29.
                Assert.Equal(Enumerable.Range(5, 25).Select(n => (byte)n), new PstBuffer(path, 10).CopyBytes(5L, 25));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WrittenMsg_ReadsBackWithRecipientsAttachmentsAndRtf()
        {
            // Rtf contains é, so the round trip also covers a non-ASCII RTF character.
            var email = new Email { Subject = "Quarterly numbers", MessageClass = "IPM.Note", Content = "Plain body", RtfContent = Rtf };
            email.From.Name = "Alice";
            email.From.EmailAddress = "alice@example.com";
            email.From.AddressType = "SMTP";
            email.To.Add(new Recipient { DisplayName = "Bob", EmailAddress = "bob@example.com", AddressType = "SMTP", Type = RecipientType.To });
            email.Cc.Add(new Recipient { DisplayName = "Carol", EmailAddress = "carol@example.com", AddressType = "SMTP", Type = RecipientType.Cc });
            email.Attachments.Add(new EmailAttachment
            {
                Filename = "a.txt",
                LongFilename = "notes a.txt",
                Attachment = Encoding.ASCII.GetBytes("attached text"),
                AttachmentMethod = AttachmentMethod.ByValue
            });

            var writer = CustomMsgWriterEngine.CreateWriter(email);
            writer.WriteMsg();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msg");
            File.WriteAllBytes(path, writer.MessageBytes);
            try
            {
                var read = CustomMsgReaderEngine.FromFile(path);
                Assert.Equal("Quarterly numbers", read.Subject);
                Assert.Equal("IPM.Note", read.MessageClass);
                Assert.Equal("Plain body", read.Content);
                Assert.Equal("Alice", read.From.Name);
                Assert.Equal("alice@example.com", read.From.EmailAddress);
                Assert.Equal(Rtf, read.RtfContent);
                // Code page 28591 is Latin-1, where each character of Rtf, é included, maps to one
                // byte, so RtfBytes must hold exactly those bytes.
                Assert.Equal(Encoding.GetEncoding(28591).GetBytes(Rtf), read.RtfBytes);
                Assert.Equal("Bob", Assert.Single(read.To).DisplayName);
                Assert.Equal("carol@example.com", Assert.Single(read.Cc).EmailAddress);
                var attachment = Assert.Single(read.Attachments);
                Assert.Equal("notes a.txt", attachment.LongFilename);
                Assert.Equal("attached text", Encoding.ASCII.GetString(attachment.Attachment));

                // FromBuffer must give the same subject from the in-memory bytes as FromFile gives
                // from the written file.
                Assert.Equal("Quarterly numbers", CustomMsgReaderEngine.FromBuffer(writer.MessageBytes).Subject);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WrittenMsg_OpensInAStandardMsgReader()
        {
            var inner = new Email { Subject = "Inner note", MessageClass = "IPM.Note", Content = "Inner body" };
            inner.To.Add(new Recipient { DisplayName = "Dan", EmailAddress = "dan@example.com", AddressType = "SMTP", Type = RecipientType.To });
            var email = new Email { Subject = "Quarterly numbers", MessageClass = "IPM.Note", Content = "Plain body" };
            // ContactEmail is written as a named property, so the external reader must also cope
            // with the named property mapping.
            email.ContactData.ContactEmail = "bob@example.com"; // a named property
            email.To.Add(new Recipient { DisplayName = "Bob", EmailAddress = "bob@example.com", AddressType = "SMTP", Type = RecipientType.To });
            email.Cc.Add(new Recipient { DisplayName = "Carol", EmailAddress = "carol@example.com", AddressType = "SMTP", Type = RecipientType.Cc });
            email.Attachments.Add(new EmailAttachment { LongFilename = "a.txt", Attachment = Encoding.ASCII.GetBytes("attached text"), AttachmentMethod = AttachmentMethod.ByValue });
            // The embedded message is written from another Email, and the external reader must
            // find its own subject and recipient.
            email.Attachments.Add(new EmailAttachment { LongFilename = "Inner note.msg", AttachmentMethod = AttachmentMethod.EmbeddedMessage, EmbeddedMessage = inner });
            // Its sectors just fill the reach of one FAT sector, so the FAT needs a second one.
            var large = new Email { Subject = new string('s', 32), MessageClass = "IPM.Note", Content = new string('x', 31328) };
            // It needs more FAT sectors than the header lists, so a DIFAT sector lists the rest.
            var huge = new Email { Subject = "Huge", MessageClass = "IPM.Note", Content = new string('x', 3600000) };

            foreach (var item in new[] { email, large, huge })
            {
                var writer = CustomMsgWriterEngine.CreateWriter(item);
                writer.WriteMsg();
                // An outside MSG parser reads the bytes, so the output must follow the compound
                // file format and not only match this project's reader.
                using (var read = new MsgReader.Outlook.Storage.Message(new MemoryStream(writer.MessageBytes)))
                {
                    Assert.Equal(item.Subject, read.Subject);
                    // TrimEnd lets the body match when the external reader returns trailing
                    // whitespace.
                    Assert.Equal(item.Content, read.BodyText.TrimEnd());
                    // Only the first email has recipients and attachments; large and huge only
                    // check the subject and body through the FAT and DIFAT layouts.
                    if (item != email) continue;
                    Assert.Equal(new[] { "bob@example.com", "carol@example.com" }, read.Recipients.Select(r => r.Email));
                    Assert.Equal("attached text", Encoding.ASCII.GetString(read.Attachments.OfType<MsgReader.Outlook.Storage.Attachment>().Single().Data));
                    var embedded = read.Attachments.OfType<MsgReader.Outlook.Storage.Message>().Single();
                    Assert.Equal("Inner note", embedded.Subject);
                    Assert.Equal("dan@example.com", embedded.Recipients.Single().Email);
                }
            }
        }

        [Fact]
        public void WrittenMsg_KeepsNamedPropertiesOfTwoPropertySetsApart()
        {
            // PSETID_Appointment (the label), added after PSETID_Address, has the smaller GUID hash code.
            var email = new Email { Subject = "Call", MessageClass = "IPM.Note", Label = 3 };
            email.ContactData.ContactEmail = "bob@example.com";

            var writer = CustomMsgWriterEngine.CreateWriter(email);
            writer.WriteMsg();
            var read = CustomMsgReaderEngine.FromBuffer(writer.MessageBytes);
            // Both values must come back, so named properties of the two property sets do not
            // overwrite each other.
            Assert.Equal("bob@example.com", read.ContactData.ContactEmail);
            Assert.Equal(3, read.Label);
        }

        [Fact]
        public void WrittenTask_KeepsItsPercentComplete()
        {
            var email = new Email { Subject = "Report", MessageClass = "IPM.Task" };
            email.TaskData.PercentComplete = 0.5;

            var writer = CustomMsgWriterEngine.CreateWriter(email);
            writer.WriteMsg();
            // 0.5 is exact in binary floating point, so exact equality after the round trip is
            // valid.
            Assert.Equal(0.5, CustomMsgReaderEngine.FromBuffer(writer.MessageBytes).TaskData.PercentComplete);
        }

        [Fact]
        public void LargeWrittenMsg_ReadsBack()
        {
            // Its FAT needs more sectors than the header lists, so a DIFAT sector lists the rest.
            var email = new Email { Subject = "Huge", MessageClass = "IPM.Note", Content = new string('x', 3600000) };

            var writer = CustomMsgWriterEngine.CreateWriter(email);
            writer.WriteMsg();
            // The whole 3,600,000-character body must come back, which needs the FAT sectors that
            // the DIFAT lists to be followed.
            Assert.Equal(email.Content, CustomMsgReaderEngine.FromBuffer(writer.MessageBytes).Content);
        }

        [Fact]
        public void CompressedRtf_MatchesTheFormatAndHandlesEveryHeaderType()
        {
            var codec = RtfInMsgCompresserDecompresser.GetInstance();

            // The worked example of the compressed RTF format: header, CRC and LZ references.
            var sample = "{\\rtf1\\ansi\\ansicpg1252\\pard hello world}\r\n";
            // The expected bytes are written as uppercase hex with no separators, and
            // BitConverter.ToString output has its dashes removed before the compare.
            var expected = "2D0000002B0000004C5A4675F1C5C7A703000A0072637067313235423" +
                           "20AF32068656C09002062770" + "5B06C647D0A800FA0";
            var compressed = codec.CompressRtf(sample);
            Assert.Equal(expected, BitConverter.ToString(compressed).Replace("-", ""));
            Assert.Equal(sample, codec.DecompressRtf(compressed, out var raw));
            // The sample is ASCII, so the raw byte count equals the string length.
            Assert.Equal(sample.Length, raw.Length);

            // Long repeats use references that run into the bytes they are writing.
            var repeated = "{\\rtf1 " + new string('a', 5000) + "}";
            Assert.Equal(repeated, codec.DecompressRtf(codec.CompressRtf(repeated), out _));

            // "MELA": stored uncompressed after the header.
            var plain = Encoding.ASCII.GetBytes("{\\rtf1 plain}");
            var mela = new byte[16 + plain.Length];
            // The 16-byte header holds little-endian 32-bit fields: size after the first field
            // (payload plus 12), raw size, type marker, and a CRC left at zero.
            BitConverter.GetBytes(plain.Length + 12).CopyTo(mela, 0);
            BitConverter.GetBytes(plain.Length).CopyTo(mela, 4);
            BitConverter.GetBytes(0x414C454D).CopyTo(mela, 8);
            plain.CopyTo(mela, 16);
            Assert.Equal("{\\rtf1 plain}", codec.DecompressRtf(mela, out _));

            // Three bytes are too short for the 16-byte header, and the result is an empty string
            // and an empty raw array, not an exception.
            Assert.Equal(string.Empty, codec.DecompressRtf(new byte[3], out var none));
            Assert.Empty(none);
            // The clone leaves mela intact, and clearing offset 8 breaks the type marker, so
            // decompression must throw InvalidDataException.
            var unknown = (byte[])mela.Clone();
            unknown[8] = 0;
            Assert.Throws<InvalidDataException>(() => codec.DecompressRtf(unknown, out _));
        }
    }
}
