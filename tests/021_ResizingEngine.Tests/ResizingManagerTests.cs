using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ResizingEngine;
using ResizingEngine.DataObjects;
using Xunit;

namespace ResizingEngine.Tests
{
    public class ResizingManagerTests : IDisposable
    {
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "021-" + Guid.NewGuid().ToString("N"));

        public ResizingManagerTests()
        {
            Directory.CreateDirectory(workDir);
        }

        public void Dispose()
        {
            Directory.Delete(workDir, true);
        }

        private string Copy(string name)
        {
            string path = Path.Combine(workDir, name);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name), path);
            return path;
        }

        /// <summary>Each page as (width, height) in inches.</summary>
        private static (double W, double H)[] PageInches(string path)
        {
            using var image = System.Drawing.Image.FromFile(path);
            int count = image.GetFrameCount(FrameDimension.Page);
            return Enumerable.Range(0, count).Select(i =>
            {
                image.SelectActiveFrame(FrameDimension.Page, i);
                return (Math.Round(image.Width / image.HorizontalResolution, 2), Math.Round(image.Height / image.VerticalResolution, 2));
            }).ToArray();
        }

        [Fact]
        public void MultiPageTiffIsResizedToLetter()
        {
            // Pages of 18 x 24 and 9 x 12 inches (1-bit, 10 dpi): both are over 8.5 x 11.
            string path = Copy("TwoPagesOversize.tif");

            ResultStatus result = new ResizingManager(new ResizingOptions(1)).ResizeImageSync(path);

            Assert.Equal(ResizingErrorCodes.AllPagesResized, result.Error);
            Assert.Equal(2, result.ResizedPageCount);
            var pages = PageInches(path);
            Assert.Equal(2, pages.Length);
            Assert.All(pages, p => Assert.True(p.W <= 8.5 && p.H == 11.0, $"{p.W} x {p.H}"));
        }

        [Fact]
        public void MultiPageTiffIsResizedToTabloidOnlyWhereOversize()
        {
            // Against 11 x 17 only the 18 x 24 page is oversize; the 9 x 12 page is kept as it is.
            string path = Copy("TwoPagesOversize.tif");

            ResultStatus result = new ResizingManager(new ResizingOptions(2)).ResizeImageSync(path);

            Assert.Equal(ResizingErrorCodes.SomePagesResized, result.Error);
            Assert.Equal(1, result.ResizedPageCount);
            var pages = PageInches(path);
            Assert.Equal((11.0, 14.67), pages[0]);
            Assert.Equal((9.0, 12.0), pages[1]);
        }

        [Fact]
        public void TiffThatFitsIsNotRewritten()
        {
            string path = Copy("OnePage9x12.tif");
            byte[] before = File.ReadAllBytes(path);

            ResultStatus result = new ResizingManager(new ResizingOptions(2)).ResizeImageSync(path);

            Assert.Equal(ResizingErrorCodes.ResizeNotRequired, result.Error);
            Assert.Equal(0, result.ResizedPageCount);
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void PdfPageBoxIsResizedToLetter()
        {
            // One 17 x 22 inch page with text only (no vector graphics), so the page box is scaled.
            string path = Copy("Oversize17x22.pdf");

            ResultStatus result = new ResizingManager(new ResizingOptions(1)).ResizeImageSync(path);

            Assert.Equal(ResizingErrorCodes.AllPagesResized, result.Error);
            Assert.Equal(1, result.ResizedPageCount);
            var box = Regex.Matches(File.ReadAllText(path), @"/MediaBox\s*\[([^\]]*)\]").Cast<Match>().Last().Groups[1].Value;
            Assert.Equal("0 0 612 792", box.Trim());
        }

        [Fact]
        public void UnsupportedOrMissingFilesReportAnException()
        {
            var manager = new ResizingManager(new ResizingOptions(1));

            ResultStatus other = manager.ResizeImageSync(Path.Combine(workDir, "page.png"));
            Assert.Equal(ResizingErrorCodes.Exception, other.Error);
            Assert.Contains("is not supported", other.Description);

            ResultStatus missing = manager.ResizeImageSync(Path.Combine(workDir, "missing.tif"));
            Assert.Equal(ResizingErrorCodes.Exception, missing.Error);
        }
    }
}
