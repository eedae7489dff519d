using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DiscoveryPortal.Common;
using Xunit;

namespace DiscoveryPortal.Common.Tests
{
    public class ImageConvertTests : IDisposable
    {
        private readonly DirectoryPath output = DirectoryPath.Create(Path.GetTempPath(), "dp-images-" + Guid.NewGuid().ToString("N"));

        public ImageConvertTests()
        {
            output.EnsureExists();
        }

        public void Dispose()
        {
            Directory.Delete(output.FullPath, true);
        }

        private static FilePath Data(string name) =>
            new FilePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name));

        /// <summary>Each test page has a black 10x10 square at x = page*10, y = 5.</summary>
        private static void AssertPage(string file, int page)
        {
            using (var bitmap = new Bitmap(file))
            {
                Assert.True(bitmap.GetPixel(page * 10 + 5, 10).GetBrightness() < 0.3f, $"{file}: square missing");
                Assert.True(bitmap.GetPixel((page + 1) % 3 * 10 + 5, 10).GetBrightness() > 0.7f, $"{file}: square in the wrong place");
            }
        }

        [Fact]
        public void ConvertTiff_splits_a_colour_tiff_into_jpeg_pages_and_a_bilevel_tiff_into_bw_tiff_pages()
        {
            IImageConvert convert = new ImageConvert();

            Assert.Equal(ConversionStatus.MultiPageSuccess, convert.ConvertTiff(Data("three-pages-rgb.tif"), output, "scan"));
            Assert.Equal(new[] { "scan_001.jpg", "scan_002.jpg", "scan_003.jpg" }, convert.LastOutputMultipleFilePaths.Select(f => f.FileName));
            for (int page = 0; page < 3; page++)
            {
                var file = convert.LastOutputMultipleFilePaths.ElementAt(page);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, file.ReadAllBytes().Take(2));
                AssertPage(file.FullPath, page);
            }
            Assert.Equal(string.Empty, convert.LastErrorMessage);

            Assert.Equal(ConversionStatus.MultiPageSuccess, convert.ConvertTiff(Data("three-pages-bw.tif"), output, "bw"));
            Assert.Equal(new[] { "bw_001.tif", "bw_002.tif", "bw_003.tif" }, convert.LastOutputMultipleFilePaths.Select(f => f.FileName));
            for (int page = 0; page < 3; page++)
            {
                var bytes = convert.LastOutputMultipleFilePaths.ElementAt(page).ReadAllBytes();
                Assert.Equal(new byte[] { (byte)'I', (byte)'I', 42, 0 }, bytes.Take(4));
                // 40x30 at one bit per pixel, uncompressed: 5 bytes a row.
                Assert.True(bytes.Length < 40 * 30 / 8 + 200, "not a 1-bit tiff");
                AssertPage(convert.LastOutputMultipleFilePaths.ElementAt(page).FullPath, page);
            }
        }

        [Fact]
        public void ConvertTiff_reports_what_it_did_not_convert()
        {
            IImageConvert convert = new ImageConvert();

            // A single page at or below the bit depth limit stays as it is.
            Assert.Equal(ConversionStatus.NotConverted, convert.ConvertTiff(Data("one-page-bw.tif"), output, "one"));
            Assert.Empty(Directory.GetFiles(output.FullPath));

            // A single page above the limit (here a bilevel page with the limit at 0) becomes a JPEG.
            Assert.Equal(ConversionStatus.SinglePageSuccess, convert.ConvertTiff(Data("one-page-bw.tif"), output, "one", 0));
            Assert.Equal("one.jpg", convert.LastOutputFilePath.FileName);
            AssertPage(convert.LastOutputFilePath.FullPath, 0);

            // With the limit raised to the colour depth, colour pages are split into tiff pages.
            Assert.Equal(ConversionStatus.MultiPageSuccess, convert.ConvertTiff(Data("three-pages-rgb.tif"), output, "rgb", 24));
            Assert.All(convert.LastOutputMultipleFilePaths, f => Assert.Equal(".tif", f.Extension));

            var png = output.ToFile("picture.png");
            using (var bitmap = new Bitmap(4, 4))
            {
                bitmap.Save(png.FullPath, System.Drawing.Imaging.ImageFormat.Png);
            }
            Assert.Equal(ConversionStatus.IncorrectInputType, convert.ConvertTiff(png, output, "png"));

            var text = output.ToFile("not-an-image.tif");
            text.WriteAllText("plain text");
            Assert.Equal(ConversionStatus.ConversionFailure, convert.ConvertTiff(text, output, "text"));
            Assert.Contains("not-an-image.tif", convert.LastErrorMessage);
        }
    }
}
