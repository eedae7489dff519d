using System;
using System.IO;
using System.Text;
using IXVARO.Dps.Content;
using IXVARO.Dps.Decryption;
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

        /// <summary>
        /// Every expander (and the extractor, which holds one) reads Office metadata through readers
        /// that set the Aspose licence from the embedded resource when their type is first used; no
        /// licence ships, so expansion and extraction by URI stop as the expander is made.
        /// </summary>
        [Fact]
        public void Expansion_StopsAtTheAsposeLicence()
        {
            var refused = Assert.Throws<TypeInitializationException>(() => new FileExpander());
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.InnerException.Message);
        }

        /// <summary>
        /// The Word decryptor that 016's export and OCR steps pick sets the Aspose.Words licence the
        /// same way, so no file is decrypted.
        /// </summary>
        [Fact]
        public void Decryption_StopsAtTheAsposeLicence()
        {
            var refused = Assert.Throws<TypeInitializationException>(() => new DecryptionProvider().GetDecryptionFormat(FileCategory.OfficeXml, 0, OfficeCategory.Word));
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.InnerException.Message);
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
