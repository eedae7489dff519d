// Stand-in for Aspose.CAD: licence (refused, see LicenseRefusal), the loaded drawing, and
// the TIFF rasterisation options. The renderer draws no CAD entity: a saved page is white.
using System;
using System.IO;
using Aspose.CAD.ImageOptions;

namespace Aspose.CAD
{
    public class License
    {
        public void SetLicense(Stream licenseStream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public struct Size
    {
        public Size(int width, int height) { Width = width; Height = height; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height) { Width = width; Height = height; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool IsEmpty => Width == 0 && Height == 0;
    }

    public class Image : IDisposable
    {
        private Image(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            Path = path;
        }

        internal string Path { get; }

        /// <summary>The drawing's extent; the plain renderer reads no geometry, so it is empty.</summary>
        public Size Size { get; } = new Size(0, 0);

        public static Image Load(string path) => new Image(path);

        /// <summary>Rasterises to a single TIFF page of the options' page size (white).</summary>
        public void Save(string path, ImageOptionsBase options)
        {
            var size = options.VectorRasterizationOptions?.PageSize ?? new SizeF(0, 0);
            int width = Math.Max(1, (int)Math.Round(size.IsEmpty ? Math.Max(1, Size.Width) : size.Width));
            int height = Math.Max(1, (int)Math.Round(size.IsEmpty ? Math.Max(1, Size.Height) : size.Height));
            using (var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.White);
                // The options' Compression and ExpectedFormat are ignored here; Aspose.CAD writes
                // the TIFF page with them.
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Tiff);
            }
        }

        /// <summary>
        /// Frees nothing, unlike the library's Image, which releases the loaded drawing.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Aspose.CAD.FileFormats.Tiff.Enums
{
    public enum TiffExpectedFormat { Default, TiffLzwRgb, TiffLzwBw, TiffCcittFax4 }
    public enum TiffCompressions { None, Lzw, CcittFax4, Jpeg, Deflate }
}

namespace Aspose.CAD.ImageOptions
{
    using Aspose.CAD.FileFormats.Tiff.Enums;

    public class CadRasterizationOptions
    {
        public bool ExportAllLayoutContent { get; set; }
        public SizeF PageSize { get; set; }
    }

    public abstract class ImageOptionsBase
    {
        public CadRasterizationOptions VectorRasterizationOptions { get; set; }
    }

    public class TiffOptions : ImageOptionsBase
    {
        public TiffOptions(TiffExpectedFormat format) { ExpectedFormat = format; }
        public TiffExpectedFormat ExpectedFormat { get; }
        public TiffCompressions Compression { get; set; }
    }
}
