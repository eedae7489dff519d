// Part of the Aspose.Imaging stand-in, for the members 021 ResizingEngine calls: RasterImage,
// TiffFrame, PngImage, Graphics, Color, SolidBrush, resolution and proportional resizing, and saving
// a TiffImage of several frames. Pixels are scaled and drawn by System.Drawing; the multi-page TIFF
// is written here (TiffWriter), because libgdiplus can't add pages to a TIFF.
using System;
using System.IO;
using System.Linq;
using Aspose.Imaging.FileFormats.Tiff;
using Aspose.Imaging.FileFormats.Tiff.Enums;
using Aspose.Imaging.ImageOptions;

namespace Aspose.Imaging
{
    public partial class Image
    {
        public virtual double HorizontalResolution => bitmap.HorizontalResolution;

        public virtual double VerticalResolution => bitmap.VerticalResolution;

        public virtual void SetResolution(double dpiX, double dpiY)
        {
            bitmap.SetResolution((float)dpiX, (float)dpiY);
        }

        public void ResizeWidthProportionally(int newWidth)
        {
            Resize(newWidth, (int)Math.Round((double)Height * newWidth / Width));
        }

        public void ResizeHeightProportionally(int newHeight)
        {
            Resize((int)Math.Round((double)Width * newHeight / Height), newHeight);
        }

        /// <summary>
        /// Saves in the image's own format (a TIFF of all its frames for a TiffImage).
        /// </summary>
        public virtual void Save(string filePath)
        {
            // Every non-TIFF image is written as TIFF here, as GetOriginalOptions always gives
            // TiffOptions; the library keeps the loaded format.
            Save(filePath, GetOriginalOptions());
        }

        internal void Resize(int width, int height)
        {
            var resized = new System.Drawing.Bitmap(Math.Max(1, width), Math.Max(1, height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            resized.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            using (var graphics = System.Drawing.Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, resized.Width, resized.Height);
            }
            bitmap.Dispose();
            bitmap = resized;
        }

        internal System.Drawing.Bitmap CloneBitmap()
        {
            var copy = new System.Drawing.Bitmap(bitmap);
            copy.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            return copy;
        }
    }

    public abstract class RasterImage : Image
    {
        internal RasterImage(System.Drawing.Bitmap bitmap, int bitsPerPixel)
            : base(bitmap, bitsPerPixel)
        {
        }
    }

    public struct Color
    {
        internal readonly System.Drawing.Color Value;

        private Color(System.Drawing.Color value)
        {
            Value = value;
        }

        public static Color White => new Color(System.Drawing.Color.White);

        public static Color Black => new Color(System.Drawing.Color.Black);
    }

    /// <summary>
    /// Draws on an image, through System.Drawing.
    /// </summary>
    public class Graphics
    {
        private readonly Image image;

        public Graphics(Image sourceImage)
        {
            image = sourceImage;
        }

        /// <summary>
        /// Only a SolidBrush works here; other brushes fail the cast, though the library fills with
        /// gradient and texture brushes too.
        /// </summary>
        public void FillRectangle(Brushes.Brush brush, int x, int y, int width, int height)
        {
            using (var graphics = System.Drawing.Graphics.FromImage(image.bitmap))
            using (var fill = new System.Drawing.SolidBrush(((Brushes.SolidBrush)brush).Color.Value))
            {
                graphics.FillRectangle(fill, x, y, width, height);
            }
        }

        public void DrawImageUnscaled(Image sourceImage, int x, int y)
        {
            using (var graphics = System.Drawing.Graphics.FromImage(image.bitmap))
            {
                graphics.DrawImage(sourceImage.bitmap, x, y, sourceImage.Width, sourceImage.Height);
            }
        }
    }
}

namespace Aspose.Imaging.Brushes
{
    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

namespace Aspose.Imaging.FileFormats.Png
{
    public class PngImage : RasterImage
    {
        public PngImage(RasterImage rasterImage)
            : base(rasterImage.CloneBitmap(), 32)
        {
        }

        public PngImage(int width, int height)
            : base(NewBitmap(width, height), 32)
        {
        }

        private static System.Drawing.Bitmap NewBitmap(int width, int height)
        {
            return new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        }
    }
}

namespace Aspose.Imaging.FileFormats.Tiff
{
    /// <summary>
    /// One page of a TIFF.
    /// </summary>
    public class TiffFrame : RasterImage
    {
        internal TiffFrame(System.Drawing.Bitmap bitmap, int bitsPerPixel)
            : base(bitmap, bitsPerPixel)
        {
        }

        /// <summary>
        /// A frame made of the image, to be saved with the given options (colour depth).
        /// </summary>
        public TiffFrame(RasterImage image, TiffOptions options)
            : base(image.CloneBitmap(), BitsOf(options, image.BitsPerPixel))
        {
        }

        public static TiffFrame CopyFrame(TiffFrame tiffFrame)
        {
            return new TiffFrame(tiffFrame.CloneBitmap(), tiffFrame.BitsPerPixel);
        }

        private static int BitsOf(TiffOptions options, int bitsPerPixel)
        {
            if (options?.BitsPerSample == null || options.BitsPerSample.Length == 0)
            {
                return bitsPerPixel;
            }
            return options.BitsPerSample.Sum(b => (int)b);
        }
    }

    public partial class TiffImage
    {
        public TiffImage(TiffFrame[] frames)
            : this((Image[])frames)
        {
        }

        public TiffFrame[] Frames => Array.ConvertAll(Pages, p => (TiffFrame)p);

        public override double HorizontalResolution => Pages.Length == 0 ? 0 : Pages[0].HorizontalResolution;

        public override double VerticalResolution => Pages.Length == 0 ? 0 : Pages[0].VerticalResolution;

        /// <summary>
        /// Sets the resolution of every frame.
        /// </summary>
        public override void SetResolution(double dpiX, double dpiY)
        {
            foreach (var page in Pages)
            {
                page.SetResolution(dpiX, dpiY);
            }
        }

        /// <summary>
        /// Writes every frame into one TIFF file.
        /// </summary>
        public override void Save(string filePath)
        {
            using (var file = File.Create(filePath))
            {
                TiffWriter.Write(Pages.Select(p => p.bitmap).ToArray(), Pages.Select(p => p.BitsPerPixel == 1).ToArray(), file);
            }
        }
    }
}

namespace Aspose.Imaging.FileFormats.Tiff.Enums
{
    public enum TiffCompressions
    {
        None = 1,
        Lzw = 5,
        PackBits = 32773
    }

    public enum TiffPhotometrics
    {
        MinIsWhite = 0,
        MinIsBlack = 1,
        Rgb = 2
    }
}

namespace Aspose.Imaging.ImageOptions
{
    using Aspose.Imaging.FileFormats.Tiff.Enums;

    public partial class TiffOptions
    {
        /// <summary>
        /// Compression and Photometric are never read here; frames are saved PackBits, 1-bit or
        /// RGB, while the library applies these settings.
        /// </summary>
        public TiffCompressions Compression { get; set; }

        public ushort[] BitsPerSample { get; set; }

        public TiffPhotometrics Photometric { get; set; }
    }
}
