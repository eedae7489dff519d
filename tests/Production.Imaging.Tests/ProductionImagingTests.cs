using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Production.Imaging;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Helpers;
using Production.Imaging.Common.Models;
using Production.Imaging.Common.Results;
using Production.Imaging.FileHandlers;
using Production.Imaging.Helpers;
using Production.Imaging.Models;
using Xunit;

namespace ProductionImaging.Tests
{
    public class ProductionImagingTests
    {
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// Runs once before any test, so every test sees two cores and the loaded handler map.
        /// </summary>
        static ProductionImagingTests()
        {
            // The processor count comes from WMI (Win32_Processor), which Mono doesn't implement:
            // the test stands in for its answer through the cached count.
            typeof(SystemHelpers).GetField("_numberOfCores", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 2);
            // ProductionManager loads the handler map after the licence registration, which is
            // refused here; the jobs behind the gate get the map from the same embedded resource.
            using (var s = typeof(ProductionManager).Assembly.GetManifestResourceStream("Production.Imaging.Resources.FileTypeMapping.json"))
            using (var reader = new JsonTextReader(new StreamReader(s)))
                ProductionManager.FileMappings = JsonSerializer.Create().Deserialize<ConcurrentDictionary<Type, FileTypeMappings>>(reader);
        }

        /// <summary>
        /// A unique folder per call keeps the outputs of tests apart; the folders are not deleted.
        /// </summary>
        private static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>What ProductionManager does behind its gate: convert each source, then produce.</summary>
        private static ResultStatus Produce(ProductionOptions options, string workDir)
        {
            options.ValidateProperties();
            foreach (var file in options.SourceFiles)
            {
                // The mapping that lists the source extension gives the working format; with no
                // SetExtension the source extension is kept. First throws when no mapping lists
                // it.
                var ext = ProductionManager.FileMappings.First(m => m.Value.Mappings.Contains(Path.GetExtension(file).TrimStart('.').ToLower())).Value.SetExtension
                          ?? Path.GetExtension(file).TrimStart('.');
                // Converted copies go into workDir, apart from the output folder that the tests
                // inspect.
                var fho = new FileHandlerOptions(file, ProductionManager.GenerateConvertedFilePath(workDir, ext), null, null, PowerPointImagingTypes.Slides, default);
                FileHandlerFactory.Get(fho).Execute();
                // Working files are added in source order, which is the order the pages come out.
                options.WorkingFilePaths.Add(new WorkingFileItem(fho.TargetFile, fho.DeleteOnClose));
            }
            return ProduceHandler.Execute(options);
        }

        /// <summary>
        /// Counts pixels with brightness under one half in rows y0 up to, but not including, y1.
        /// </summary>
        private static int DarkPixels(Bitmap b, int y0, int y1)
        {
            int n = 0;
            for (int y = y0; y < y1; y++)
                for (int x = 0; x < b.Width; x++)
                    if (b.GetPixel(x, y).GetBrightness() < 0.5f) n++;
            return n;
        }

        [Fact]
        public void Managers_ReturnTheLicenceRefusal()
        {
            var dir = NewDir();
            var production = new ProductionManager().ExecuteSync(new ProductionOptions(Path.Combine(DataDir, "memo.txt"),
                new TargetFileOptions(dir, "DOC", TargetFileTypes.Tif, TargetFilePagesType.SinglePage)));
            // The licence refusal comes back as a status, not as an exception.
            Assert.Equal(ErrorCodes.Exception, production.Error);
            Assert.Contains("registration", production.Description);

            var ocr = new OcrManager().ExecuteSync(new OcrOptions(Path.Combine(DataDir, "memo.txt"), dir));
            Assert.Equal(ErrorCodes.Exception, ocr.Error);
            Assert.Contains("registration", ocr.Description);
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void TextFile_ProducesTiffPages_WithHeaderAndBatesFooter()
        {
            var dir = NewDir();
            var options = new ProductionOptions(Path.Combine(DataDir, "memo.txt"),
                new TargetFileOptions(dir, "DOC0007", TargetFileTypes.Tif, TargetFilePagesType.SinglePage) { Resolution = new ImageResolution(100, 100) })
            {
                HeaderFooter = new HeaderFooterOptions(new TextLine("CONFIDENTIAL", "", ""), new TextLine(null, null, new PageNumber("ABC", 6, 41, "")), null, null)
            };

            var status = Produce(options, NewDir());

            Assert.True(status.Error == ErrorCodes.Success, status.Description + status.ExceptionStack);
            // 60 lines of text fill two letter pages; one TIFF per page, numbered on from the name.
            Assert.Equal(new[] { "DOC0007.Tif", "DOC0008.Tif" }, status.Production.FileList.ToArray());
            Assert.Equal(2, status.Production.TotalPages);
            // The Bates counter is left at the next unused number: 41 plus two pages gives 43.
            Assert.Equal(43UL, options.HeaderFooter.Footer.Bates.Number);
            foreach (var name in status.Production.FileList)
            {
                using (var page = new Bitmap(Path.Combine(dir, name)))
                {
                    // Letter size at 100 dpi: 8.5 by 11 inches gives 850 by 1100 pixels.
                    Assert.Equal(850, page.Width);
                    Assert.Equal(1100, page.Height);
                    Assert.True(DarkPixels(page, 0, 40) > 0, "header stamped");
                    Assert.True(DarkPixels(page, page.Height - 40, page.Height) > 0, "Bates number stamped");
                    Assert.Equal(0, DarkPixels(page, 400, 700));
                }
            }
        }

        [Fact]
        public void Image_ProducesJpegPage_WithHeader()
        {
            var work = NewDir();
            var source = Path.Combine(work, "scan.png");
            using (var b = new Bitmap(300, 200))
            {
                using (var g = Graphics.FromImage(b)) { g.Clear(Color.White); g.FillRectangle(Brushes.Blue, 100, 80, 100, 40); }
                // The source matches the 100 dpi target, so the page keeps its 300-pixel width.
                b.SetResolution(100, 100);
                b.Save(source, ImageFormat.Png);
            }
            var dir = NewDir();
            var options = new ProductionOptions(source,
                new TargetFileOptions(dir, "IMG", TargetFileTypes.Jpeg, TargetFilePagesType.SinglePage) { Resolution = new ImageResolution(100, 100) })
            {
                HeaderFooter = new HeaderFooterOptions(new TextLine("", "HEADER", ""), null, null, null)
            };

            var status = Produce(options, NewDir());

            Assert.True(status.Error == ErrorCodes.Success, status.Description + status.ExceptionStack);
            var file = Path.Combine(dir, status.Production.FileList.Single());
            // The first bytes are checked, not just the name, so the content really is JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(file).Take(2).ToArray());
            using (var page = new Bitmap(file))
            {
                Assert.Equal(300, page.Width);
                Assert.True(DarkPixels(page, 0, 30) > 0, "header stamped");
                // This pixel lies inside the blue rectangle (x 100 to 200, y 80 to 120) and must
                // still be blue once the header is added.
                var c = page.GetPixel(150, 100);
                Assert.True(c.B > 150 && c.R < 100, "source content kept");
            }
        }

        [Fact]
        public void Email_RunsThroughTheRendererStandIn()
        {
            var dir = NewDir();
            var options = new ProductionOptions(Path.Combine(DataDir, "note.eml"),
                new TargetFileOptions(dir, "MAIL", TargetFileTypes.Pdf, TargetFilePagesType.AllPages) { Resolution = new ImageResolution(72, 72) });

            var status = Produce(options, NewDir());

            Assert.True(status.Error == ErrorCodes.Success, status.Description + status.ExceptionStack);
            Assert.Equal(1, status.Production.TotalPages);
            // AllPages writes every page into a single PDF.
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(dir, status.Production.FileList.Single())));
        }

        [Fact]
        public void WordFile_ASaveThatFails_IsReported()
        {
            var work = NewDir();
            var source = Path.Combine(work, "memo.docx");
            var memo = new Aspose.Words.Document(Path.Combine(DataDir, "memo.txt"), new Aspose.Words.Loading.LoadOptions());
            using (var s = File.Create(source)) memo.Save(s, Aspose.Words.SaveFormat.Docx);
            // The "missing" folder is never created, so the save fails and surfaces as
            // ProductionImagingException.
            var fho = new FileHandlerOptions(source, Path.Combine(work, "missing", "memo.pdf"), null, null, PowerPointImagingTypes.Slides, default);

            Assert.Throws<ProductionImagingException>(() => FileHandlerFactory.Get(fho).Execute());
        }

        [Fact]
        public void ResizeCanvas_GrowsByTheMarginsInPixels()
        {
            using (var image = new Vintasoft.Imaging.VintasoftImage(300, 200, Vintasoft.Imaging.PixelFormat.Bgr24) { Resolution = new Vintasoft.Imaging.Resolution(144, 144) })
            {
                // A 36 pt header is 72 pixels at 144 dpi; the content moves down by that much.
                image.ResizeCanvas(36, 0, 0, 0, out _, out _, Color.White);
                // The left, right and bottom margins are zero, so only the height grows: 200 plus
                // 72 pixels.
                Assert.Equal(272, image.Height);
                Assert.Equal(300, image.Width);
            }
        }

        [Fact]
        public void Ocr_BehindTheGate_ReportsNoEngine()
        {
            var dir = NewDir();
            var source = Path.Combine(dir, "page.png");
            using (var b = new Bitmap(50, 50)) b.Save(source, ImageFormat.Png);
            var options = new OcrOptions(source, dir, TargetFileTypes.Txt);
            // OcrHandler is called directly with validated options, past the manager's licence
            // check.
            options.ValidateProperties();

            var status = OcrHandler.Execute(options);

            Assert.Equal(ErrorCodes.Exception, status.Error);
            Assert.Contains("Tesseract OCR engine is not available", status.Description);
        }

        [Fact]
        public void Rules_AndErrorPaths()
        {
            // Unknown extensions are refused by the factory.
            Assert.Throws<NotSupportedException>(() => FileHandlerFactory.Get(
                new FileHandlerOptions("a.xyz", "b.pdf", null, null, PowerPointImagingTypes.Slides, default)));

            // A header needs a font, checked before any output is written.
            var dir = NewDir();
            var options = new ProductionOptions(Path.Combine(DataDir, "memo.txt"),
                new TargetFileOptions(dir, "DOC", TargetFileTypes.Tif, TargetFilePagesType.AllPages) { Resolution = new ImageResolution(50, 50) })
            {
                HeaderFooter = new HeaderFooterOptions(new TextLine("H", "", ""), null, null, null) { Font = null }
            };
            var status = Produce(options, NewDir());
            Assert.Equal(ErrorCodes.Exception, status.Error);
            Assert.Equal("Font for Headers cannot be null", status.Description);
            Assert.Empty(Directory.GetFiles(dir));

            // Decryptors: every password is tried, the last failure is reported; none given, no document.
            var encrypted = Path.Combine(NewDir(), "locked.xlsx");
            // A file with this header and an EncryptedPackage stream name is enough for the
            // decryptor to try each password.
            File.WriteAllBytes(encrypted, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }
                .Concat(new byte[504]).Concat(System.Text.Encoding.Unicode.GetBytes("EncryptedPackage\0")).Concat(new byte[512]).ToArray());
            var ex = Assert.ThrowsAny<Exception>(() => new ExcelDecryptor().DecryptOfficeDocuments<Aspose.Cells.Workbook>(encrypted, new[] { "a", "b" }));
            // The failure may arrive wrapped, so the inner message is checked when there is one.
            Assert.Equal("Invalid password.", (ex.InnerException ?? ex).Message);
            // An empty password list gives null without any attempt.
            Assert.Null(new ExcelDecryptor().DecryptOfficeDocuments<Aspose.Cells.Workbook>(encrypted, new string[0]));
        }
    }
}
