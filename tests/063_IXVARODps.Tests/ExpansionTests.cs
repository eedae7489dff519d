using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DiscUtils.Iso9660;
using DiscUtils.Partitions;
using IXVARO.Dps.Content;
using IXVARO.Dps.Decryption;
using IXVARO.Dps.Extractors;
using IXVARO.Dps.Hashing;
using IXVARO.EdaData.Communication;
using IXVARO.FileIdentification;
using IXVARO.PstMsgProcessor;
using IXVARO.PstMsgProcessor.Tests;
using Xunit;

namespace IXVARO.Dps.Tests
{
    public class ExpansionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dps063-" + Guid.NewGuid().ToString("N"));

        public ExpansionTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("-", "");
        }

        // The expander as 016's analysis sets it up: the listing sub-processes, the UFDR options
        // and the folders, and a handler collecting every batch.
        private FileExpander Expander(List<DpsDocument> found)
        {
            var fx = new FileExpander
            {
                ListingSubProcesses = SubProcessFlags.Identify | SubProcessFlags.Hash | SubProcessFlags.Meta | SubProcessFlags.Expand,
                ExpandCompoundDocuments = true,
                ExpandEmailAttachments = true,
                ExpanderProgressSize = 1,
                EmailHashingVersion = 3,
                AnalysisPerformsAllHashing = true
            };
            fx.ExtractDuringAnalysisOptions.ExtractedNativeTempDir = Path.Combine(_dir, "natives");
            fx.UfdrExpanderOptions.SourcesCaseDirectory = Path.Combine(_dir, "sources");
            fx.UfdrExpanderOptions.TimeZone = TimeZoneInfo.Utc;
            fx.UfdrExpanderOptions.ImportChats = fx.UfdrExpanderOptions.ImportCallLogs = fx.UfdrExpanderOptions.ImportVoiceMails = true;
            fx.UfdrExpanderOptions.MaxAttachmentSizeMB = -1;
            fx.UfdrExpanderOptions.UfdrRecordsPerChunk = 100;
            fx.ExpandedBatchAvailable += (items, root) => { found.AddRange(items); return true; };
            return fx;
        }

        private string MakeZip(string name, params (string Entry, byte[] Data)[] entries)
        {
            var path = Path.Combine(_dir, name);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var (entry, data) in entries)
                    using (var s = zip.CreateEntry(entry).Open())
                        s.Write(data, 0, data.Length);
            return path;
        }

        // A loose mail is made a DpsEmail before expansion, as 016's analysis does.
        private DpsDocument Expand(string path, List<DpsDocument> found, Action<FileExpander> configure = null)
        {
            var fx = Expander(found);
            configure?.Invoke(fx);
            var root = new DpsDocument(path) { Size = new FileInfo(path).Length };
            fx.MapCategory(root);
            if (root.FileCat.IsLooseEmail())
                root = root.NewEmailFromFile();
            fx.ExpandAll(root, null, 0);
            return root;
        }

        private string Extract(string container, DpsDocument item)
        {
            var output = Path.Combine(_dir, Guid.NewGuid().ToString("N"), "out.bin");
            new GenericExtractor().Extract(container, UriNavigator.CreateNavigator(item.CompositeUri, item.CompositeName, output));
            return File.ReadAllText(output);
        }

        // A one-message Unicode PST laid out by 037's test builder.
        private string MakePst(string messageClass = "IPM.Note")
        {
            var builder = new PstBuilder();
            builder.AddNode(0x21, 0, (0x0FF9, PropertyType.PtypBinary, Enumerable.Range(1, 16).Select(n => (byte)n).ToArray()), (0x3001, PropertyType.PtypString, "Test store"));
            builder.AddNode(0x122, 0x122, (0x3001, PropertyType.PtypString, ""));
            builder.AddNode(0x8022, 0x122, (0x3001, PropertyType.PtypString, "Inbox"), (0x3602, PropertyType.PtypInteger32, 1));
            builder.AddNode(0x200024, 0x8022, (0x001A, PropertyType.PtypString, messageClass), (0x0037, PropertyType.PtypString, "Quarterly numbers"),
                (0x0C1A, PropertyType.PtypString, "Alice"), (0x0C1F, PropertyType.PtypString, "alice@example.com"),
                (0x0E06, PropertyType.PtypTime, new DateTime(2020, 5, 1, 12, 30, 0, DateTimeKind.Utc)));
            var path = Path.Combine(_dir, "t.pst");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        // A raw disk: an MBR whose one partition (at sector 64) holds an ISO 9660 volume.
        private string MakeDiskImage(bool withFileSystem = true)
        {
            var cd = new CDBuilder();
            cd.AddFile(@"docs\note.txt", Encoding.ASCII.GetBytes("note on disk\n"));
            var volume = new MemoryStream();
            cd.Build(volume);
            var image = new MemoryStream(new byte[64 * 512 + volume.Length]);
            var table = BiosPartitionTable.Initialize(image, DiscUtils.Geometry.FromCapacity(image.Length));
            table.CreatePrimaryBySector(64, 64 + volume.Length / 512 - 1, BiosPartitionTypes.Fat16, true);
            image.Position = 64 * 512;
            if (withFileSystem)
                image.Write(volume.ToArray(), 0, (int)volume.Length);
            var path = Path.Combine(_dir, "disk.dd");
            File.WriteAllBytes(path, image.ToArray());
            return path;
        }

        [Fact]
        public void ExpandAll_Zip_ListsEachEntryWithItsHash_AndOneEntryExtractsByItsUri()
        {
            var zip = MakeZip("t.zip", ("a.txt", Encoding.ASCII.GetBytes("hello world\n")), ("dir/b.txt", Encoding.ASCII.GetBytes("second file text\n")));
            var found = new List<DpsDocument>();
            var root = new DpsDocument(zip);

            Expander(found).ExpandAll(root, null, 0);

            Assert.Equal(FileCategory.Pk, root.FileCat);
            Assert.Equal(new[] { "a.txt", "b.txt" }, found.Select(d => d.FileTitle));
            Assert.Equal(new[] { Md5("hello world\n"), Md5("second file text\n") }, found.Select(d => d.Md5));
            Assert.All(found, d => Assert.Equal(1, d.Depth));

            var output = Path.Combine(_dir, "out.txt");
            var b = found[1];
            new GenericExtractor().Extract(zip, UriNavigator.CreateNavigator(b.CompositeUri, b.CompositeName, output));
            Assert.Equal("second file text\n", File.ReadAllText(output));
        }

        [Fact]
        public void ExpandAll_Eml_ListsTheAttachment()
        {
            var found = new List<DpsDocument>();
            var root = new DpsDocument(Data("mail.eml"));

            Expander(found).ExpandAll(root, null, 0);

            Assert.Equal(FileCategory.MailFileMime, root.FileCat);
            var attachment = Assert.Single(found);
            Assert.Equal(("report.txt", 17L, Md5("report body text\n")), (attachment.FileTitle, attachment.Size, attachment.Md5));
        }

        [Fact]
        public void ExpandAll_Ufdr_YieldsCommunicationsWithTheirAttachments()
        {
            var found = new List<DpsDocument>();
            // The phone owner, as 016 fills it in from the source before expanding.
            var root = new DpsDocument(Data("phone.ufdr")) { UfdrPhoneNumbers = new List<string> { "15550000000@s.whatsapp.net" }, Custodian = "Owner", SourceId = 7 };

            Expander(found).ExpandAll(root, null, 0);

            Assert.Equal(FileCategory.Ufdr, root.FileCat);
            var records = found.OfType<DpsCommunication>().ToList();
            Assert.Equal(5, records.Count);
            Assert.Equal(CommunicationType.Call, records.Single(r => r.FileTitle.StartsWith("Call_")).CommunicationType);
            Assert.Equal(CommunicationType.Sms, records.Single(r => r.FileTitle.StartsWith("SMS_")).CommunicationType);
            // Chat messages and voice mails parse to their types too, with no metadata error.
            Assert.All(records, r => Assert.Empty(r.Exceptions));
            var photo = found.Single(d => d.FileTitle == "photo1.jpg");
            Assert.Equal((2, Md5("JPEG-photo-bytes")), (photo.Depth, photo.Md5));
            Assert.StartsWith("Chat_", photo.Parent.FileTitle);
        }

        [Fact]
        public void ExpandAll_DocxInAZip_ReadsItsMetadata_WhileTheEmbeddingListingStaysBehindTheZipLicence()
        {
            var zip = MakeZip("d.zip", ("embed.docx", File.ReadAllBytes(Data("embed.docx"))));
            var found = new List<DpsDocument>();

            Expander(found).ExpandAll(new DpsDocument(zip), null, 0);

            var docx = Assert.Single(found);
            Assert.Equal(FileCategory.OfficeXml, docx.FileCat);
            Assert.Equal(("Test Title", "Carol"), (docx.Title, docx.Author));
            // The embedded files are read through the zip component, whose unlock code is refused.
            Assert.Contains(docx.Exceptions, e => e.InnerException is UnauthorizedAccessException);
        }

        [Fact]
        public void ExpandAll_PdfInAZip_ListsTheEmbeddedFile_WhichExtractsByItsUri()
        {
            var zip = MakeZip("p.zip", ("att.pdf", File.ReadAllBytes(Data("att.pdf"))));
            var found = new List<DpsDocument>();

            Expander(found).ExpandAll(new DpsDocument(zip), null, 0);

            var attachment = found.Single(d => d.Depth == 2);
            Assert.Equal(("att.txt", Md5("attached inside pdf\n")), (attachment.FileTitle, attachment.Md5));

            var output = Path.Combine(_dir, "att.out");
            new GenericExtractor().Extract(zip, UriNavigator.CreateNavigator(attachment.CompositeUri, attachment.CompositeName, output));
            Assert.Equal("attached inside pdf\n", File.ReadAllText(output));
        }

        [Fact]
        public void HashProviders_HashBytesMailsAndCommunications()
        {
            using (var hasher = new DefaultHashProvider())
            {
                hasher.HashBytes(Encoding.ASCII.GetBytes("abc"));
                Assert.Equal(("900150983CD24FB0D6963F7D28E17F72", "A9993E364706816ABA3E25717850C26C9CD0D89D"), (hasher.Md5Hash.ToUpperInvariant(), hasher.Sha1Hash.ToUpperInvariant()));
            }

            string MailHash(string subject, string body)
            {
                var mail = new DpsEmail { Subject = subject, Content = body };
                var provider = new DefaultMailHashProvider { HashVersion = 3 };
                provider.HashEmail(mail);
                return provider.Md5Hash;
            }
            // Version 3 hashes the body lower-cased with its white space runs made one.
            Assert.Equal(MailHash("Report", "Hello   World\r\n"), MailHash("Report", "hello world"));
            Assert.NotEqual(MailHash("Report", "hello world"), MailHash("Other", "hello world"));

            string CommunicationHash(CommunicationType type, string text)
            {
                var item = new DpsCommunication { EntryId = "msg-1", CommunicationType = type, From = "a", To = "b;c", DateSent = new DateTime(2021, 1, 1), Content = text };
                new CommunicationHashProvider().HashDpsCommunication(item);
                return item.Md5;
            }
            Assert.Equal(CommunicationHash(CommunicationType.Sms, "hi"), CommunicationHash(CommunicationType.Sms, "hi"));
            Assert.NotEqual(CommunicationHash(CommunicationType.Sms, "hi"), CommunicationHash(CommunicationType.Sms, "bye"));
            // An e-mail record hashes under its own record type, not as an invalid one.
            Assert.False(string.IsNullOrEmpty(CommunicationHash(CommunicationType.Email, "hi")));
        }

        [Fact]
        public void DtSearchFileConverter_PutsTheTextOfAFileOnTheDocument()
        {
            var file = Path.Combine(_dir, "note.txt");
            File.WriteAllText(file, "plain text for the index");
            var doc = new DpsDocument(file);

            new DtSearchFileConverter { MaxContentBuffer = 1 << 20 }.FromFile(doc, file);

            Assert.Contains("plain text for the index", doc.Content);
            Assert.True(doc.HasValidContent);
        }

        [Fact]
        public void ExpandAll_Pst_ThroughTheCustomEngine_ListsTheMessage_AndAnInventoriedMessageExpandsSingly()
        {
            var pst = MakePst();
            var found = new List<DpsDocument>();

            var root = Expand(pst, found, fx => fx.PstExpanderOptions.PstIngestionTool = PstIngestionTools.CustomEngine);

            Assert.Equal(FileCategory.OutlookStore, root.FileCat);
            var mail = Assert.IsType<DpsEmail>(Assert.Single(found));
            Assert.Equal(("Quarterly numbers", "Alice", "alice@example.com", new DateTime(2020, 5, 1, 12, 30, 0)), (mail.Subject, mail.From.DisplayName, mail.From.SmtpAdress, mail.Received));
            Assert.Equal(@"t.pst?Test store\Inbox\Quarterly numbers.msg", mail.CompositeName);
            Assert.False(string.IsNullOrEmpty(mail.Md5));

            // A store larger than the listing buffer is inventoried, and 016 later expands each
            // entry by its point.
            var inventoried = Expand(pst, new List<DpsDocument>(), fx =>
            {
                fx.PstExpanderOptions.PstIngestionTool = PstIngestionTools.CustomEngine;
                fx.InventoryContainers = true;
                fx.MaxContainerIngestionAgents = 2;
                fx.MinContainerInventoryEntries = 1;
                fx.MaxBuffer = 1024;
            });
            var chunk = Assert.Single(inventoried.Chunks);
            var navigator = UriNavigator.CreateNavigator(chunk.CompositeUri, chunk.CompositeName);
            navigator.CurrentPointIndex = navigator.Count - 1;
            navigator.CurrentPoint.AdditionalData = chunk.AdditionalData;
            var expander = Expander(new List<DpsDocument>());
            expander.PstExpanderOptions.PstIngestionTool = PstIngestionTools.CustomEngine;
            var single = (DpsEmail)expander.ExpandSingle(new DpsDocument(pst), null, navigator.CurrentPoint);
            Assert.Equal((mail.Subject, mail.Md5), (single.Subject, single.Md5));
        }

        [Fact]
        public void ExpandAll_Msg_FillsTheMail_AndItsAttachmentExtractsByItsUri()
        {
            var message = new Independentsoft.Msg.Message { MessageClass = "IPM.Note", Subject = "Budget", Body = "See attached", SenderName = "Alice", SenderEmailAddress = "alice@example.com" };
            message.Recipients.Add(new Independentsoft.Msg.Recipient { DisplayName = "Bob", EmailAddress = "bob@example.com", AddressType = "SMTP", RecipientType = Independentsoft.Msg.RecipientType.To });
            message.Attachments.Add(new Independentsoft.Msg.Attachment { FileName = "a.txt", Data = Encoding.ASCII.GetBytes("attached text"), Method = Independentsoft.Msg.AttachmentMethod.Embedded });
            var msg = Path.Combine(_dir, "m.msg");
            message.Save(msg);
            var found = new List<DpsDocument>();

            var root = (DpsEmail)Expand(msg, found);

            Assert.Equal(("Budget", "alice@example.com", "bob@example.com"), (root.Subject, root.From.SmtpAdress, root.To.Single().SmtpAdress));
            Assert.Empty(root.Exceptions);
            var attachment = Assert.Single(found);
            Assert.Equal(("a.txt", Md5("attached text")), (attachment.FileTitle, attachment.Md5));
            Assert.Equal("attached text", Extract(msg, attachment));
        }

        [Fact]
        public void ExpandAll_Mbox_ListsEachMessage_WhichExtractsByItsUri()
        {
            var mbox = Path.Combine(_dir, "t.mbox");
            File.WriteAllText(mbox, "From a@x Sat Jan  1 10:00:00 2022\nFrom: Alice <a@x.com>\nSubject: First\nDate: Sat, 1 Jan 2022 10:00:00 +0000\n\nBody one\n\n" +
                "From b@x Sun Jan  2 10:00:00 2022\nFrom: Bob <b@x.com>\nSubject: Second\n\nBody two\n");
            var found = new List<DpsDocument>();

            var root = Expand(mbox, found);

            Assert.Equal(FileCategory.Mbox, root.FileCat);
            Assert.Equal(new[] { "First", "Second" }, found.Cast<DpsEmail>().Select(m => m.Subject));
            Assert.Equal(new DateTime(2022, 1, 1, 10, 0, 0), ((DpsEmail)found[0]).Sent);
            Assert.All(found, m => Assert.False(string.IsNullOrEmpty(m.Md5)));
            Assert.EndsWith("Body two\n", Extract(mbox, found[1]));
        }

        [Fact]
        public void ExpandAll_Ics_FillsTheAppointment_AndListsItsAttachment()
        {
            var ics = Path.Combine(_dir, "t.ics");
            File.WriteAllText(ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:1@x\r\nDTSTART:20220105T100000Z\r\nDTEND:20220105T110000Z\r\nSUMMARY:Planning\r\n" +
                "ORGANIZER:mailto:alice@example.com\r\nATTACH;ENCODING=BASE64;VALUE=BINARY;X-FILENAME=agenda.txt:" + Convert.ToBase64String(Encoding.ASCII.GetBytes("agenda items\n")) + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            var found = new List<DpsDocument>();

            var root = (DpsEmail)Expand(ics, found);

            Assert.Equal(("Planning", "IPM.APPOINTMENT", new DateTime(2022, 1, 5, 10, 0, 0)), (root.Subject, root.MessageClass, root.AppointmentData.StartTime));
            Assert.Empty(root.Exceptions);
            var attachment = Assert.Single(found);
            Assert.Equal(("agenda.txt", Md5("agenda items\n")), (attachment.FileTitle, attachment.Md5));
            Assert.Equal("agenda items\n", Extract(ics, attachment));
        }

        [Fact]
        public void ExpandAll_SevenZip_ListsEachEntry_WhichExtractsByItsUri()
        {
            var found = new List<DpsDocument>();

            var root = Expand(Data("plain.7z"), found);

            Assert.Equal(FileCategory.SevenZip, root.FileCat);
            Assert.Equal(new[] { "NSRLFile.txt", "a.mp3", "report.xml" }, found.Select(d => d.FileTitle));
            Assert.Equal(Md5("hello nsrl\n"), found[0].Md5);
            Assert.Equal("audio-bytes", Extract(Data("plain.7z"), found[1]));
        }

        [Fact]
        public void ExpandAll_Rar_ListsEachEntry_WhichExtractsByItsUri()
        {
            // A RAR 4 archive with one stored file: marker, main header, file header, data, end.
            var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            uint Crc(byte[] b, int start) { crc.Reset(); crc.Update(new ArraySegment<byte>(b, start, b.Length - start)); return (uint)crc.Value; }
            byte[] Block(byte[] header) { BitConverter.GetBytes((ushort)Crc(header, 2)).CopyTo(header, 0); return header; }
            var data = Encoding.ASCII.GetBytes("hello rar\n");
            var file = new MemoryStream();
            using (var w = new BinaryWriter(file, Encoding.ASCII, true))
            {
                w.Write((ushort)0); w.Write((byte)0x74); w.Write((ushort)0x8000); w.Write((ushort)(32 + 5)); w.Write(data.Length); w.Write(data.Length);
                w.Write((byte)0); w.Write(Crc(data, 0)); w.Write(0x5A210000); w.Write((byte)20); w.Write((byte)0x30); w.Write((ushort)5); w.Write(0x20); w.Write("a.txt".ToCharArray());
            }
            var rar = Path.Combine(_dir, "t.rar");
            File.WriteAllBytes(rar, new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 }.Concat(Block(new byte[] { 0, 0, 0x73, 0, 0, 13, 0, 0, 0, 0, 0, 0, 0 }))
                .Concat(Block(file.ToArray())).Concat(data).Concat(new byte[] { 0xC4, 0x3D, 0x7B, 0x00, 0x40, 0x07, 0x00 }).ToArray());
            var found = new List<DpsDocument>();

            var root = Expand(rar, found);

            Assert.Equal(FileCategory.Rar, root.FileCat);
            var entry = Assert.Single(found);
            Assert.Equal(("a.txt", Md5("hello rar\n")), (entry.FileTitle, entry.Md5));
            Assert.Equal("hello rar\n", Extract(rar, entry));
        }

        [Fact]
        public void ExpandAll_RawDiskImage_ListsTheFilesOfItsVolume_WhichExtractByTheirUri()
        {
            var image = MakeDiskImage();
            var found = new List<DpsDocument>();

            var root = Expand(image, found);

            Assert.Equal(FileCategory.RawForensicImage, root.FileCat);
            var note = Assert.Single(found);
            Assert.Equal(("note.txt;1", Md5("note on disk\n")), (note.FileTitle, note.Md5));
            Assert.Equal("note on disk\n", Extract(image, note));
        }

        [Fact]
        public void Decryption_OpensAPasswordProtectedWordFile_ThroughTheProviderAndTheExpander()
        {
            // Grown past one 4096-byte segment: NPOI 2.7.2 leaves the last block of a shorter
            // package undecrypted unless it is whole (Office's own files are never that small).
            var docx = Path.Combine(_dir, "plain.docx");
            File.Copy(Data("embed.docx"), docx);
            var noise = new byte[4096];
            new Random(1).NextBytes(noise);
            using (var zip = ZipFile.Open(docx, ZipArchiveMode.Update))
            using (var media = zip.CreateEntry("word/media/noise.bin").Open())
                media.Write(noise, 0, noise.Length);
            var plain = File.ReadAllBytes(docx);
            var locked = Path.Combine(_dir, "locked.docx");
            File.WriteAllBytes(locked, OfficeEncryption.Encrypt(plain, "secret"));

            // As 016's export and OCR steps pick a decryptor.
            var decryptor = new DecryptionProvider().GetDecryptionFormat(FileCategory.OfficeXml, 0, OfficeCategory.Word);
            var output = Path.Combine(_dir, "open.docx");
            Assert.IsType<WordOpenXmlDecryptor>(decryptor);
            Assert.True(decryptor.TryDecryptToFile(locked, "secret", output));
            Assert.Equal(plain, File.ReadAllBytes(output));

            // As 016's analysis takes a loose file: identified, flagged by its metadata, then
            // decrypted with the case's password list.
            var fx = Expander(new List<DpsDocument>());
            fx.DecryptionProvider.Passwords = new List<string> { "wrong", "secret" };
            var doc = new DpsDocument(locked);
            var buffer = File.ReadAllBytes(locked);
            fx.ExtractMetadata(doc, buffer);
            Assert.Equal((WellKnownFileType.MsEncryptedStructuredStorageObject, FileCategory.OfficeXml, (bool?)true), (doc.FileType, doc.FileCat, doc.IsEncrypted));
            Assert.True(fx.Decrypt(doc, ref buffer, true));
            Assert.Equal(("secret", true, false), (doc.Password, doc.IsDecrypted, doc.IsEncrypted));
            fx.ExtractMetadata(doc, buffer);
            Assert.Equal((OfficeCategory.Word, "Test Title", "Carol"), (doc.OfficeCategory, doc.Title, doc.Author));
        }

        [Fact]
        public void GzipBzip2AndTar_StopAtTheRefusedUnlockOfTheirCompressionComponent()
        {
            var file = Path.Combine(_dir, "a.txt.gz");
            using (var gz = new GZipStream(File.Create(file), CompressionMode.Compress))
                gz.Write(new byte[] { 65, 66 }, 0, 2);
            var tar = Path.Combine(_dir, "a.tar");
            using (var archive = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateOutputTarArchive(File.Create(tar)))
            {
                archive.RootPath = _dir.Replace('\\', '/');
                archive.WriteEntry(ICSharpCode.SharpZipLib.Tar.TarEntry.CreateEntryFromFile(file), false);
            }
            var bz2 = Path.Combine(_dir, "a.txt.bz2");
            using (var input = File.OpenRead(file))
            using (var output = File.Create(bz2))
                ICSharpCode.SharpZipLib.BZip2.BZip2.Compress(input, output, false, 9);

            foreach (var (path, category) in new[] { (file, FileCategory.Gz), (tar, FileCategory.Tar), (bz2, FileCategory.Bz2) })
            {
                var found = new List<DpsDocument>();
                var root = new DpsDocument(path);
                var refused = Assert.Throws<UnauthorizedAccessException>(() => Expander(found).ExpandAll(root, null, 0));
                Assert.Equal(category, root.FileCat);
                Assert.StartsWith("Vendor license key [chilkat-", refused.Message);
                Assert.Empty(found);
            }
        }

        [Fact]
        public void PstFaults_FilteredClassesAreSkipped_AndAnUnreadableStoreIsRecordedOnIt()
        {
            void CustomEngine(FileExpander fx) => fx.PstExpanderOptions.PstIngestionTool = PstIngestionTools.CustomEngine;
            var found = new List<DpsDocument>();

            Expand(MakePst("IPM.Microsoft.ScheduleData.FreeBusy"), found, CustomEngine);
            Assert.Empty(found);

            var damaged = Path.Combine(_dir, "damaged.pst");
            File.WriteAllBytes(damaged, File.ReadAllBytes(MakePst()).Take(1100).ToArray());
            var root = Expand(damaged, found, CustomEngine);
            Assert.Empty(found);
            Assert.Equal(FileCategory.OutlookStore, root.FileCat);
            Assert.Contains(root.Exceptions, e => e is ParseException);
        }

        [Fact]
        public void ImageAndPasswordFaults_LeaveTheItemsUnlistedOrFlaggedUntilOpened()
        {
            // A partition whose file system is unknown is reported, and nothing is listed.
            var found = new List<DpsDocument>();
            var root = Expand(MakeDiskImage(withFileSystem: false), found);
            Assert.Empty(found);
            Assert.Contains(root.Exceptions, e => e.Message.Contains("Unknown file system"));

            // Passwords that don't open the file leave it encrypted and its bytes as they were.
            var locked = Path.Combine(_dir, "locked.docx");
            var encrypted = OfficeEncryption.Encrypt(File.ReadAllBytes(Data("embed.docx")), "secret");
            File.WriteAllBytes(locked, encrypted);
            var fx = Expander(new List<DpsDocument>());
            var doc = new DpsDocument(locked);
            var buffer = encrypted;
            Assert.False(fx.Decrypt(doc, ref buffer, true));
            fx.DecryptionProvider.Passwords = new List<string> { "Secret", "" };
            Assert.False(fx.Decrypt(doc, ref buffer, true));
            Assert.Same(encrypted, buffer);
            Assert.True(string.IsNullOrEmpty(doc.Password) && doc.IsDecrypted != true);

            // A Word 97 file is flagged by the fEncrypted bit of its FIB, and stays encrypted too.
            var fib = new byte[4096];
            new byte[] { 0xEC, 0xA5 }.CopyTo(fib, 0);
            fib[11] = 1;
            var ole = new NPOI.POIFS.FileSystem.POIFSFileSystem();
            ole.CreateDocument(new MemoryStream(fib), "WordDocument");
            var word97 = new DpsDocument(Path.Combine(_dir, "locked.doc"));
            using (var file = File.Create(word97.WorkingFile))
                ole.WriteFileSystem(file);
            byte[] none = null;
            fx.ExtractMetadata(word97);
            Assert.Equal((FileCategory.OfficeBin, (bool?)true, false), (word97.FileCat, word97.IsEncrypted, fx.Decrypt(word97, ref none, true)));

            // A password zip is listed with its entry flagged until a password from the list opens
            // it; the password then travels in the entry's URI, by which it extracts.
            var zip = Path.Combine(_dir, "p.zip");
            using (var output = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)) { Password = "pw" })
            {
                output.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("a.txt"));
                output.Write(Encoding.ASCII.GetBytes("zipped secret"), 0, 13);
            }
            var flagged = new List<DpsDocument>();
            Expand(zip, flagged);
            Assert.True(Assert.Single(flagged).IsEncrypted);
            var opened = new List<DpsDocument>();
            Expand(zip, opened, x => x.DecryptionProvider.Passwords = new List<string> { "x", "pw" });
            Assert.Equal(Md5("zipped secret"), Assert.Single(opened).Md5);
            Assert.Equal("zipped secret", Extract(zip, opened[0]));
        }
    }
}
