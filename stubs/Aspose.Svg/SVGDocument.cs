// Stand-in for Aspose.SVG: licence (refused, see LicenseRefusal), the SVG document (read for
// its size) and the image rendering device, which writes a white page of that size.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Aspose.Svg.Rendering.Image;

namespace Aspose.Svg
{
    public class License
    {
        /// <summary>
        /// Every licence is refused here, where Aspose.SVG applies a valid one.
        /// </summary>
        public void SetLicense(Stream licenseStream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public class SVGDocument : IDisposable
    {
        public SVGDocument(string path)
        {
            var root = XDocument.Load(path).Root;
            if (root == null || root.Name.LocalName != "svg") throw new InvalidDataException("The file holds no SVG document.");
            var viewBox = ((string)root.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Width = Length((string)root.Attribute("width")) ?? (viewBox?.Length == 4 ? Number(viewBox[2]) : 300);
            Height = Length((string)root.Attribute("height")) ?? (viewBox?.Length == 4 ? Number(viewBox[3]) : 150);
        }

        internal double Width { get; }
        internal double Height { get; }

        private static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>A length in user units (px); percentages and missing values give null.</summary>
        private static double? Length(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Trim().EndsWith("%")) return null;
            var m = Regex.Match(value.Trim(), @"^([-\d.]+)\s*(px|pt|in|cm|mm)?$");
            if (!m.Success) return null;
            double v = Number(m.Groups[1].Value);
            switch (m.Groups[2].Value)
            {
                case "pt": return v * 96 / 72;
                case "in": return v * 96;
                case "cm": return v * 96 / 2.54;
                case "mm": return v * 96 / 25.4;
                default: return v;
            }
        }

        /// <summary>
        /// Gives a blank white image of the page size, where Aspose.SVG draws the document's
        /// content.
        /// </summary>
        public void RenderTo(ImageDevice device) => device.Render(Width, Height);

        public void Dispose() { }
    }
}

namespace Aspose.Svg.Rendering.Image
{
    public enum ImageFormat { Png, Jpeg, Bmp, Gif, Tiff }

    public class ImageRenderingOptions
    {
        public ImageRenderingOptions(ImageFormat format) { Format = format; }
        public ImageFormat Format { get; }
    }

    public class ImageDevice : IDisposable
    {
        private readonly ImageRenderingOptions _options;
        private readonly string _path;

        public ImageDevice(ImageRenderingOptions options, string path) { _options = options; _path = path; }

        internal void Render(double width, double height)
        {
            using (var bitmap = new System.Drawing.Bitmap(Math.Max(1, (int)Math.Round(width)), Math.Max(1, (int)Math.Round(height))))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.White);
                bitmap.Save(_path, Format(_options.Format));
            }
        }

        private static System.Drawing.Imaging.ImageFormat Format(ImageFormat f)
        {
            switch (f)
            {
                case ImageFormat.Jpeg: return System.Drawing.Imaging.ImageFormat.Jpeg;
                case ImageFormat.Bmp: return System.Drawing.Imaging.ImageFormat.Bmp;
                case ImageFormat.Gif: return System.Drawing.Imaging.ImageFormat.Gif;
                case ImageFormat.Tiff: return System.Drawing.Imaging.ImageFormat.Tiff;
                default: return System.Drawing.Imaging.ImageFormat.Png;
            }
        }

        public void Dispose() { }
    }
}
