/*
 * Unit tests for mail and metadata extraction, each feeding one small input straight to the code
 * under test. Task fields are checked for their output, and the sender of an Exchange item is set
 * through the private SetFrom. A Notes timestamp is read through a remoting proxy that stands in
 * for the COM document. Hidden slides are detected in generated pptx files, and core and extended
 * properties are read from a flat OPC file. Files are written to a per-instance temp folder that
 * Dispose removes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.Dps.Meta;
using IXVARO.Dps.Meta.OpenXml;
using Xunit;

namespace IXVARO.Dps.Tests
{
    public class MailAndMetaTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, so tests do not share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dps063m-" + Guid.NewGuid().ToString("N"));

        public MailAndMetaTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            // Only IOException is swallowed, so a file still open does not fail teardown. Other
            // exceptions still surface.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact]
        public void TaskFields_ShowPercentCompleteNotTotalWork()
        {
            // A task with 50 percent complete and 480 total work.
            var fields = new Mail.Meta.Task { PercentComplete = 50, TotalWork = 480 }.GetFields(false);

            // Fields are keyed by display name, and each value is the number's text: 50 becomes
            // "50", 480 becomes "480".
            Assert.Equal("50", fields["Percent Complete"]);
            Assert.Equal("480", fields["Total Work"]);
        }

        /// <summary>
        /// An Exchange sender whose item holds no sent-representing fields (the engine reports them
        /// as empty strings) keeps its X.400 address.
        /// </summary>
        [Fact]
        public void CustomEngineFrom_KeepsTheX400AddressOfAnExchangeSender()
        {
            const string x400 = "/O=ACME/OU=EXCHANGE ADMINISTRATIVE GROUP/CN=RECIPIENTS/CN=ANN";
            var email = new PstMsgProcessor.Output.Email();
            email.From.Name = "Ann Lee";
            // The address is in X.400 form, and the "EX" address type marks the sender as an
            // Exchange sender.
            email.From.EmailAddress = x400;
            email.From.AddressType = "EX";
            var doc = new DpsEmail();

            // SetFrom is private and static, so it is called through reflection with a null
            // target.
            typeof(CustomEnginePstUtil).GetMethod("SetFrom", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { doc, email, false });

            Assert.Equal("Ann Lee", doc.From.DisplayName);
            // The display name and the X.400 address both pass through to the document's sender.
            Assert.Equal(x400, doc.From.X400Address);
        }

        /// <summary>
        /// A Notes document whose every item reads as the given text; the document interface is a
        /// COM interop type, so it is stood in for by a proxy.
        /// </summary>
        private class Note : System.Runtime.Remoting.Proxies.RealProxy, Domino.NotesItem
        {
            /// <summary>
            /// The proxy is built over the NotesDocument type found in the assembly that holds
            /// NsfExpander.
            /// </summary>
            public Note(string text) : base(typeof(Mail.Notes.NsfExpander).Assembly.GetType("Domino.NotesDocument")) => Text = text;
            public string Text { get; }
            /// <summary>
            /// As a NotesItem, the Note reports its text's length and a Text item type.
            /// </summary>
            public int ValueLength => Text.Length;
            public Domino.IT_TYPE type => Domino.IT_TYPE.Text;

            /// <summary>
            /// Every call on the proxy returns the Note itself. So when the document is asked for
            /// an item, it hands back a NotesItem that reads as the given text.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg) =>
                new System.Runtime.Remoting.Messaging.ReturnMessage(this, null, 0, null, (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg);
        }

        [Fact]
        public void NotesTimestamp_KeepsADateThatFallsToday()
        {
            // Today at 09:00 local time.
            var posted = DateTime.Today.AddHours(9);

            // GetTimestamp is private and static, so it is called through reflection. The proxy
            // stands in for the document, and PostedDate is the item name.
            var read = typeof(Mail.Notes.NsfExpander).GetMethod("GetTimestamp", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new Note(posted.ToString()).GetTransparentProxy(), "PostedDate" });

            // The date read back is today's posting time converted to UTC. A date falling on the
            // current day is kept and not treated as missing.
            Assert.Equal(posted.ToUniversalTime(), read);
        }

        [Fact]
        public void PresentationMeta_FlagsASlideHiddenFromTheShow()
        {
            // Builds a pptx that holds only slide parts, slide1.xml, slide2.xml and so on, with
            // one slide per attribute string. It runs the presentation extractor with extended
            // metadata and returns its hidden-slide flag.
            bool? HasHiddenSlides(params string[] slideAttributes)
            {
                var file = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".pptx");
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(file)))
                {
                    for (var i = 0; i < slideAttributes.Length; i++)
                    {
                        zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry($"ppt/slides/slide{i + 1}.xml"));
                        // Each attribute string is placed inside the p:sld start tag, so an empty
                        // string leaves that slide without a show attribute.
                        var xml = Encoding.UTF8.GetBytes($"<p:sld xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"{slideAttributes[i]}><p:cSld/></p:sld>");
                        zip.Write(xml, 0, xml.Length);
                    }
                }
                // IsEncrypted is set to false on the document before extraction.
                var doc = new DpsDocument(file) { IsEncrypted = false };
                new PresentationMLMeta().ExtractMetadata(doc, new MetadataFlags { ExtendedMetadata = true });
                return doc.HasHiddenSlides;
            }

            // A slide without the show attribute is shown; show="0" hides it.
            Assert.True(HasHiddenSlides("", " show=\"0\""));
            // Two slides without the attribute give false, not null.
            Assert.False(HasHiddenSlides("", ""));
        }

        [Fact]
        public void FlatOpcMeta_ReadsCorePropertiesAndTheLaterParts()
        {
            var file = Path.Combine(_dir, "report.xml");
            // A flat OPC package: a single XML file whose parts are pkg:part elements. The core
            // properties part comes first, and the extended properties part comes after it.
            File.WriteAllText(file,
                "<?xml version=\"1.0\" standalone=\"yes\"?>" +
                "<pkg:package xmlns:pkg=\"http://schemas.microsoft.com/office/2006/xmlPackage\">" +
                "<pkg:part pkg:name=\"/docProps/core.xml\" pkg:contentType=\"application/vnd.openxmlformats-package.core-properties+xml\"><pkg:xmlData>" +
                "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                "<dc:title>Quarterly report</dc:title><dc:creator>Ann Lee</dc:creator></cp:coreProperties></pkg:xmlData></pkg:part>" +
                "<pkg:part pkg:name=\"/docProps/app.xml\" pkg:contentType=\"application/vnd.openxmlformats-officedocument.extended-properties+xml\"><pkg:xmlData>" +
                "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\"><Company>Acme</Company></Properties></pkg:xmlData></pkg:part>" +
                "</pkg:package>", Encoding.UTF8);
            var doc = new DpsDocument(file) { IsEncrypted = false };

            // Extraction runs with default MetadataFlags.
            new OpenXmlGenericMeta().ExtractMetadata(doc, new MetadataFlags());

            // Title and creator come from the core part and Company from the later extended part,
            // so parts after the first are read too.
            Assert.Equal(("Quarterly report", "Ann Lee", "Acme"), (doc.Title, doc.Author, doc.Company));
        }
    }
}
