using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using IXVARO.FileIdentification;
using IXVARO.FileIdentification.Verifiers;
using Xunit;

namespace IXVARO.FileIdentification.Tests
{
    /// <summary>Small sample files, made in a temp folder for each test run.</summary>
    public sealed class Samples : IDisposable
    {
        public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fi-tests-" + Guid.NewGuid().ToString("N"));

        public const string Eml = "From: Ann <ann@example.com>\r\nTo: Bob <bob@example.com>\r\nSubject: Hello\r\nMessage-ID: <1@example.com>\r\nMIME-Version: 1.0\r\nContent-Type: text/plain\r\n\r\nHi Bob\r\n";
        public const string Ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:1@example.com\r\nSUMMARY:Review\r\nDTSTART:20240101T100000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
        public const string Pdf = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids [] /Count 0 >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n";

        public Samples()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path("mail.eml"), Eml);
            File.WriteAllText(Path("meeting.ics"), Ics);
            File.WriteAllText(Path("doc.pdf"), Pdf);
            File.WriteAllText(Path("notes.txt"), "Just some plain notes.\nSecond line.\n");
            File.WriteAllBytes(Path("blob.bin"), Enumerable.Range(0, 300).Select(i => (byte)(i * 7 % 251 + 1)).ToArray());
            using (var zip = ZipFile.Open(Path("bundle.zip"), ZipArchiveMode.Create))
                Write(zip, "a.txt", "alpha");
            WriteOoxml(Path("letter.docx"), "word/document.xml", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
            WriteOoxml(Path("macro.docx"), "word/document.xml", "application/vnd.ms-word.document.macroEnabled.main+xml");
            WriteOoxml(Path("book.xlsx"), "xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
            WriteOoxml(Path("deck.pptx"), "ppt/presentation.xml", "application/vnd.ms-powerpoint.presentation.macroEnabled.main+xml");
        }

        public string Path(string name) => System.IO.Path.Combine(Dir, name);

        private static void WriteOoxml(string file, string mainPart, string contentType)
        {
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                Write(zip, "[Content_Types].xml",
                    "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    $"<Override PartName=\"/{mainPart}\" ContentType=\"{contentType}\"/></Types>");
                Write(zip, mainPart, "<?xml version=\"1.0\"?><root/>");
            }
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                w.Write(text);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class FileIdentificationTests : IClassFixture<Samples>
    {
        private readonly Samples _s;
        private readonly IFileIdentificationProvider _provider = FileIdentificationFactory.CreateFileIdentificationProvider();

        public FileIdentificationTests(Samples s)
        {
            _s = s;
        }

        [Fact]
        public void IdentifyFileType_ByPath_GivesTypeDescriptionMimeAndCategory()
        {
            var zip = _provider.IdentifyFileType(_s.Path("bundle.zip"));
            Assert.Equal(WellKnownFileType.PkZipArchive, zip.FileType);
            Assert.Equal(FileCategory.Pk, zip.FileCategory);
            Assert.Equal("application/zip", zip.MimeType);
            Assert.Equal("ZIP", zip.FileTypeActiveExtension);

            var pdf = _provider.IdentifyFileType(_s.Path("doc.pdf"));
            Assert.Equal((WellKnownFileType.AdobePdf, FileCategory.Pdf, "application/pdf"), (pdf.FileType, pdf.FileCategory, pdf.MimeType));

            var mail = _provider.IdentifyFileType(_s.Path("mail.eml"));
            Assert.Equal((WellKnownFileType.InternetMessageMime, FileCategory.MailFileMime), (mail.FileType, mail.FileCategory));

            var word = _provider.IdentifyFileType(_s.Path("letter.docx"));
            Assert.Equal((WellKnownFileType.MsWord20072010OpenXml, FileCategory.OfficeXml, OfficeCategory.Word), (word.FileType, word.FileCategory, word.OfficeCategory));

            var text = _provider.IdentifyFileType(_s.Path("notes.txt"));
            Assert.Equal((WellKnownFileType.TextFile, FileCategory.None, "text/plain"), (text.FileType, text.FileCategory, text.MimeType));

            var blob = _provider.IdentifyFileType(_s.Path("blob.bin"));
            Assert.Equal(WellKnownFileType.Unknown, blob.FileType);
            Assert.Equal(FileTypeDescriptionsUnidentified, blob.FileTypeDescription);
            Assert.Equal(FileCategory.None, blob.FileCategory);
        }

        private const string FileTypeDescriptionsUnidentified = "Unidentified";

        [Fact]
        public void IdentifyFileType_ByNameAndBuffer_AndByTypeId()
        {
            byte[] buffer = Encoding.ASCII.GetBytes(Samples.Ics);
            var ics = _provider.IdentifyFileType("meeting.ics", ref buffer);
            Assert.Equal((WellKnownFileType.CalendarFile, FileCategory.Ics), (ics.FileType, ics.FileCategory));

            var byId = _provider.IdentifyFileType(WellKnownFileType.SevenZipArchive);
            Assert.Equal(FileCategory.SevenZip, byId.FileCategory);
            Assert.Equal("application/x-7z-compressed", byId.MimeType);
            Assert.True(byId.FileCategory.IsArchive());

            // An extended (library-defined) type id resolves from the library's own table.
            var portfolio = _provider.IdentifyFileType(WellKnownFileType.PdfPortfolio);
            Assert.Equal(("Adobe Portable Document Format (Portfolio)", FileCategory.PdfPortfolio), (portfolio.FileTypeDescription, portfolio.FileCategory));
        }

        [Fact]
        public void IdentifyFileType_VerifiersCorrectTheEngine_AndRejectWhatDoesNotVerify()
        {
            // A text file with message headers but no real message body is not kept as mail when
            // the MIME verifier cannot find three qualifying headers.
            File.WriteAllText(_s.Path("weak.eml"), "Received: x\r\nReturn-Path: <a@b>\r\nX-Other: y\r\n\r\nbody");
            var weak = _provider.IdentifyFileType(_s.Path("weak.eml"));
            Assert.Equal(WellKnownFileType.InternetMessage, weak.FileType);
            Assert.Equal(FileCategory.None, weak.FileCategory);

            // A .tar.gz name turns a gzip hit into TarGz.
            using (var gz = new GZipStream(File.Create(_s.Path("set.tar.gz")), CompressionMode.Compress))
                gz.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.Equal(FileCategory.TarGz, _provider.IdentifyFileType(_s.Path("set.tar.gz")).FileCategory);

            // A missing file is an engine error.
            var x = Assert.Throws<FileIdentificationException>(() => _provider.IdentifyFileType(_s.Path("missing.doc")));
            Assert.Equal((int)TalleTia.FileInvestigator.ErrorReturnCodes.FileNotFound, x.ErrorCode);
        }

        [Fact]
        public void ListKnownTypes_DescriptionsExtensionsAndCategoryIds()
        {
            var descriptions = _provider.GetAllDescriptions();
            var extensions = _provider.GetAllExtensions();
            Assert.Equal("7-Zip Archive", descriptions[WellKnownFileType.SevenZipArchive]);
            Assert.Equal("Forensic Image Segment File", descriptions[WellKnownFileType.RawForensicImageSegment]);
            Assert.Contains("7Z", extensions[WellKnownFileType.SevenZipArchive]);
            Assert.Equal(new[] { string.Empty }, extensions[0]);
            Assert.Equal(new[] { "002", "###" }, extensions[WellKnownFileType.RawForensicImageSegment]);

            var catIds = _provider.GetFileCatFileIds();
            Assert.Contains(WellKnownFileType.MsOutlookPst20032007, catIds[FileCategory.OutlookStore]);
            Assert.Contains(WellKnownFileType.UniversalForensicExtractionDeviceReport, catIds[FileCategory.Ufdr]);
            // The caller gets a copy: changing it leaves the provider's table alone.
            catIds[FileCategory.Pk].Clear();
            Assert.NotEmpty(_provider.GetFileCatFileIds()[FileCategory.Pk]);
        }

        [Fact]
        public void CategoryRules()
        {
            Assert.True(FileCategory.PdfPortfolio.IsArchive());
            Assert.False(FileCategory.Pdf.IsArchive());
            Assert.True(FileCategory.RawForensicImage.IsArchiveOrForensicImage());
            Assert.False(FileCategory.ForensicImageSegmentFile.IsArchiveOrForensicImage());
            Assert.Equal(FileCategoryExtensions.ArchiveCategories.OrderBy(c => c), Enum.GetValues(typeof(FileCategory)).Cast<FileCategory>().Where(c => c.IsArchive()).OrderBy(c => c));

            Assert.Equal(FileCategory.OutlookItem, FileCategory.OutlookStore.InferEmailCat());
            Assert.Equal(FileCategory.StoreBasedMime, FileCategory.Mbox.InferEmailCat());
            Assert.Equal(FileCategory.None, FileCategory.MailFileMime.InferEmailCat());
            Assert.True(FileCategory.Dbx.IsMimeMailStore() && FileCategory.LotusNotesStore.IsNonMimeMailStore());
            Assert.True(FileCategory.StoreBasedMime.IsEmail() && FileCategory.Ics.IsLooseEmail());
            Assert.True(WellKnownFileType.MsOutlookOst2013.IsOst() && WellKnownFileType.MsOutlookPst972002.IsPst());

            Assert.Equal(FileCategory.TarGz, FileCategoryExtensions.MapExtension(@"c:\in\set.TAR.GZ"));
            Assert.Equal(FileCategory.Gz, FileCategoryExtensions.MapExtension("my.report.gz"));
            Assert.Equal(FileCategory.ForensicImageSegmentFile, FileCategoryExtensions.MapExtension("disk.E07"));
            Assert.Equal(FileCategory.None, FileCategoryExtensions.MapExtension("readme"));
            Assert.Equal(OfficeCategory.Excel, FileCategoryExtensions.MapOfficeExtension("b.XLSM"));
        }

        [Fact]
        public void Verifiers_ConfirmFormats()
        {
            Assert.True(new MimeVerifier().Verify(_s.Path("mail.eml")));
            // Two of the qualifying headers and no Message-Id or Reply-To are not enough.
            Assert.False(new MimeVerifier().Verify("x.eml", Encoding.ASCII.GetBytes("From: a@b.c\r\nSubject: s\r\n\r\nbody")));
            Assert.False(new MimeVerifier().Verify(_s.Path("blob.bin")));

            Assert.True(new IcsVerifier().Verify(_s.Path("meeting.ics")));
            Assert.False(new IcsVerifier().Verify(_s.Path("notes.txt")));

            var word = new MsWordVerifier();
            Assert.True(word.Verify(_s.Path("macro.docx")));
            Assert.Equal((WellKnownFileType.MsWord20072010WithMacros, FileCategory.OfficeXml), (word.VerifiedFileType, word.VerifiedCategory));
            Assert.False(word.Verify(_s.Path("book.xlsx")));
            Assert.Equal(WellKnownFileType.Unknown, word.VerifiedFileType);

            var excel = new MsExcelVerifier();
            Assert.True(excel.Verify(_s.Path("book.xlsx")));
            Assert.Equal(WellKnownFileType.MsExcel20072010OpenXml, excel.VerifiedFileType);
            // A listed extension is taken at its word without reading the file.
            Assert.True(excel.Verify("named.xltm", new byte[0]));
            Assert.Equal(WellKnownFileType.MsExcel20072010MacrosTemplate, excel.VerifiedFileType);

            var ppt = new MsPowerPointVerifier();
            Assert.True(ppt.Verify(_s.Path("deck.pptx")));
            Assert.Equal(WellKnownFileType.MsPowerPoint20072010WithMacros, ppt.VerifiedFileType);
            Assert.False(ppt.Verify(_s.Path("letter.docx")));
        }
    }
}
