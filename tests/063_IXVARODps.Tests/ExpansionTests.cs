using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IXVARO.Dps.Content;
using IXVARO.Dps.Extractors;
using IXVARO.Dps.Hashing;
using IXVARO.EdaData.Communication;
using IXVARO.FileIdentification;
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
                ExpanderProgressSize = 1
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
    }
}
