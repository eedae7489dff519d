using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IXVARO.FileIdentification;
using IXVARO.FileIdentification.Verifiers;
using Xunit;

namespace IXVARO.FileIdentification.Tests
{
    /// <summary>Small sample files, made in a temp folder for each test run.</summary>
    public sealed class Samples : IDisposable
    {
        /// <summary>
        /// Each fixture run gets its own folder under the temp path, so test runs never share or
        /// overwrite sample files.
        /// </summary>
        public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fi-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// CRLF line endings, one event inside one calendar; the calendar verifier must accept this
        /// text.
        /// </summary>
        public const string Ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:1@example.com\r\nSUMMARY:Review\r\nDTSTART:20240101T100000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

        public Samples()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path("meeting.ics"), Ics);
            // The plain text file is the negative case for the calendar verifier and the path
            // handed to the engine.
            File.WriteAllText(Path("notes.txt"), "Just some plain notes.\nSecond line.\n");
            // letter.docx and macro.docx differ only in the main part's content type, so the Word
            // verifier must tell them apart by that type alone.
            WriteOoxml(Path("letter.docx"), "word/document.xml", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
            WriteOoxml(Path("macro.docx"), "word/document.xml", "application/vnd.ms-word.document.macroEnabled.main+xml");
            WriteOoxml(Path("book.xlsx"), "xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
            // The presentation carries the macro-enabled content type, which is why the PowerPoint
            // verifier reports the WithMacros type for it.
            WriteOoxml(Path("deck.pptx"), "ppt/presentation.xml", "application/vnd.ms-powerpoint.presentation.macroEnabled.main+xml");
        }

        public string Path(string name) => System.IO.Path.Combine(Dir, name);

        private static void WriteOoxml(string file, string mainPart, string contentType)
        {
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                // Only an Override for the main part is written, so the verifiers must find the
                // format from this entry and the part it names.
                Write(zip, "[Content_Types].xml",
                    "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    $"<Override PartName=\"/{mainPart}\" ContentType=\"{contentType}\"/></Types>");
                Write(zip, mainPart, "<?xml version=\"1.0\"?><root/>");
            }
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream; in Create mode a ZipArchive allows one
            // open entry at a time, so each must close before the next is made.
            using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                w.Write(text);
        }

        public void Dispose()
        {
            // A folder still in use must not fail the whole class; it is then left behind.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class FileIdentificationTests : IClassFixture<Samples>
    {
        private readonly Samples _s;
        /// <summary>
        /// Each test instance gets a fresh provider, while the sample folder is shared across the
        /// class.
        /// </summary>
        private readonly IFileIdentificationProvider _provider = FileIdentificationFactory.CreateFileIdentificationProvider();

        public FileIdentificationTests(Samples s)
        {
            _s = s;
        }

        /// <summary>
        /// The engine verifies no key here (the placeholder key of FiEngine.GetLicenseKey), so it
        /// refuses to identify or describe, and the refusal comes back as FileIdentificationException
        /// with the engine's code. The extended types are the library's own and resolve without it.
        /// </summary>
        [Fact]
        public void IdentifyFileType_StopsAtTheEngineKey_ExceptForExtendedTypes()
        {
            // The path and the id overloads must both fail, each with this same code.
            const int expiredRegistrationKey = (int)TalleTia.FileInvestigator.ErrorReturnCodes.ExpiredRegistrationKey;
            var byPath = Assert.Throws<FileIdentificationException>(() => _provider.IdentifyFileType(_s.Path("notes.txt")));
            Assert.Equal(expiredRegistrationKey, byPath.ErrorCode);
            var byId = Assert.Throws<FileIdentificationException>(() => _provider.IdentifyFileType(WellKnownFileType.SevenZipArchive));
            Assert.Equal(expiredRegistrationKey, byId.ErrorCode);

            // PdfPortfolio is an extended type, so it resolves even though the engine refused the
            // calls above.
            var portfolio = _provider.IdentifyFileType(WellKnownFileType.PdfPortfolio);
            Assert.Equal(("Adobe Portable Document Format (Portfolio)", FileCategory.PdfPortfolio, "PDF"), (portfolio.FileTypeDescription, portfolio.FileCategory, portfolio.FileTypeActiveExtension));
        }

        [Fact]
        public void ListKnownTypes_DescriptionsExtensionsAndCategoryIds()
        {
            var descriptions = _provider.GetAllDescriptions();
            var extensions = _provider.GetAllExtensions();
            // The engine's types are probed until its first refusal, so only the extended types are listed.
            Assert.Equal(new[] { WellKnownFileType.PdfPortfolio, WellKnownFileType.RawForensicImageSegment }, descriptions.Keys.OrderBy(k => k));
            Assert.Equal("Forensic Image Segment File", descriptions[WellKnownFileType.RawForensicImageSegment]);
            // Key 0 maps to a single empty extension.
            Assert.Equal(new[] { string.Empty }, extensions[0]);
            // The segment type lists two extensions, in this order.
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
            // ArchiveCategories must hold exactly the categories for which IsArchive is true; a
            // category added to one and not the other fails here.
            Assert.Equal(FileCategoryExtensions.ArchiveCategories.OrderBy(c => c), Enum.GetValues(typeof(FileCategory)).Cast<FileCategory>().Where(c => c.IsArchive()).OrderBy(c => c));

            // A store infers its item category, while a loose MIME mail file infers None.
            Assert.Equal(FileCategory.OutlookItem, FileCategory.OutlookStore.InferEmailCat());
            Assert.Equal(FileCategory.StoreBasedMime, FileCategory.Mbox.InferEmailCat());
            Assert.Equal(FileCategory.None, FileCategory.MailFileMime.InferEmailCat());
            Assert.True(FileCategory.Dbx.IsMimeMailStore() && FileCategory.LotusNotesStore.IsNonMimeMailStore());
            Assert.True(FileCategory.StoreBasedMime.IsEmail() && FileCategory.Ics.IsLooseEmail());
            Assert.True(WellKnownFileType.MsOutlookOst2013.IsOst() && WellKnownFileType.MsOutlookPst972002.IsPst());

            // Matching ignores case, and the two-part .tar.gz is recognised before the last
            // extension alone.
            Assert.Equal(FileCategory.TarGz, FileCategoryExtensions.MapExtension(@"c:\in\set.TAR.GZ"));
            Assert.Equal(FileCategory.Gz, FileCategoryExtensions.MapExtension("my.report.gz"));
            // Segment extensions other than the first number map to the segment category too.
            Assert.Equal(FileCategory.ForensicImageSegmentFile, FileCategoryExtensions.MapExtension("disk.E07"));
            Assert.Equal(FileCategory.None, FileCategoryExtensions.MapExtension("readme"));
            Assert.Equal(OfficeCategory.Excel, FileCategoryExtensions.MapOfficeExtension("b.XLSM"));
        }

        [Fact]
        public void MapExtension_TakesTheLastExtensionWhenTheMiddleOneOnlyStartsLikeTar()
        {
            // "tarball" only starts with "tar", so the name is not read as .tar.gz.
            Assert.Equal(FileCategory.Gz, FileCategoryExtensions.MapExtension("backup.tarball.gz"));
        }

        [Fact]
        public void Verifiers_ConfirmFormats()
        {
            // The MIME verifier sets the Aspose licence from its embedded resource, which is not
            // shipped: the licence is refused before any message is read.
            var refused = Assert.Throws<TypeInitializationException>(() => new MimeVerifier());
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.InnerException.Message);

            Assert.True(new IcsVerifier().Verify(_s.Path("meeting.ics")));
            Assert.False(new IcsVerifier().Verify(_s.Path("notes.txt")));

            var word = new MsWordVerifier();
            Assert.True(word.Verify(_s.Path("macro.docx")));
            // VerifiedFileType and VerifiedCategory describe the last Verify call.
            Assert.Equal((WellKnownFileType.MsWord20072010WithMacros, FileCategory.OfficeXml), (word.VerifiedFileType, word.VerifiedCategory));
            Assert.False(word.Verify(_s.Path("book.xlsx")));
            // A failed Verify resets the type to Unknown instead of keeping the earlier match.
            Assert.Equal(WellKnownFileType.Unknown, word.VerifiedFileType);

            var excel = new MsExcelVerifier();
            Assert.True(excel.Verify(_s.Path("book.xlsx")));
            Assert.Equal(WellKnownFileType.MsExcel20072010OpenXml, excel.VerifiedFileType);
            // A listed extension is taken at its word without reading the file.
            Assert.True(excel.Verify("named.xltm", new byte[0]));
            // The type comes from the extension alone, since the byte array is empty.
            Assert.Equal(WellKnownFileType.MsExcel20072010MacrosTemplate, excel.VerifiedFileType);

            var ppt = new MsPowerPointVerifier();
            Assert.True(ppt.Verify(_s.Path("deck.pptx")));
            Assert.Equal(WellKnownFileType.MsPowerPoint20072010WithMacros, ppt.VerifiedFileType);
            // A Word package must not pass as a presentation.
            Assert.False(ppt.Verify(_s.Path("letter.docx")));
        }
    }
}
