// Stand-in for VintaSoft Imaging image processing: pixel format changes (black-white, gray),
// inversion and canvas resizing, done on the System.Drawing pixels; units and geometry helpers.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace Vintasoft.Imaging.ImageProcessing
{
    public class ImageProcessingException : ImagingException
    {
        public ImageProcessingException(string message) : base(message) { }
    }

    public abstract class ProcessingCommandBase
    {
        public virtual bool RestoreSourcePixelFormat { get; set; } = true;
        public void ExecuteInPlace(VintasoftImage image) => Apply(image);
        protected internal abstract void Apply(VintasoftImage image);

        /// <summary>Runs <paramref name="pixel"/> over every pixel of the bitmap (ARGB 32 bit).</summary>
        internal static void ForEachPixel(Bitmap bitmap, Func<int, int, int, int, int> pixel)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var row = new int[bitmap.Width];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    var ptr = data.Scan0 + y * data.Stride;
                    System.Runtime.InteropServices.Marshal.Copy(ptr, row, 0, row.Length);
                    for (int x = 0; x < row.Length; x++)
                    {
                        int v = row[x];
                        row[x] = pixel((v >> 24) & 0xFF, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
                    }
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, ptr, row.Length);
                }
            }
            finally { bitmap.UnlockBits(data); }
        }

        internal static int Luminance(int r, int g, int b) => (r * 299 + g * 587 + b * 114) / 1000;
        internal static int Argb(int a, int r, int g, int b) => (a << 24) | (r << 16) | (g << 8) | b;
    }

    public class CompositeCommand : ProcessingCommandBase
    {
        private readonly ProcessingCommandBase[] _commands;
        public CompositeCommand(params ProcessingCommandBase[] commands) { _commands = commands; }
        protected internal override void Apply(VintasoftImage image)
        {
            foreach (var command in _commands) command.Apply(image);
        }
    }

    public enum BinarizationMode { Threshold, Global, Adaptive, UseDithering, ColorMatrix }

    public class ChangePixelFormatToBlackWhiteCommand : ProcessingCommandBase
    {
        public ChangePixelFormatToBlackWhiteCommand() : this(BinarizationMode.Threshold) { }
        public ChangePixelFormatToBlackWhiteCommand(BinarizationMode mode) { BinarizationMode = mode; }
        public BinarizationMode BinarizationMode { get; set; }
        public int Threshold { get; set; } = 128;

        /// <summary>A black-white copy of the bitmap (luminance against the threshold).</summary>
        internal Bitmap Binarize(Bitmap source)
        {
            var result = new Bitmap(source);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            int threshold = Threshold;
            ForEachPixel(result, (a, r, g, b) =>
            {
                int l = a == 0 ? 255 : Luminance(r, g, b);
                return l < threshold ? Argb(255, 0, 0, 0) : Argb(255, 255, 255, 255);
            });
            return result;
        }

        protected internal override void Apply(VintasoftImage image)
            => image.SetBitmap(Binarize(image.Bitmap), PixelFormat.BlackWhite);
    }

    public class ChangePixelFormatToGrayscaleCommand : ProcessingCommandBase
    {
        public ChangePixelFormatToGrayscaleCommand(PixelFormat pixelFormat) { PixelFormat = pixelFormat; }
        public PixelFormat PixelFormat { get; }
        protected internal override void Apply(VintasoftImage image)
        {
            ForEachPixel(image.Bitmap, (a, r, g, b) => { int l = Luminance(r, g, b); return Argb(255, l, l, l); });
            image.SetPixelFormat(PixelFormat);
        }
    }

    public class ChangePixelFormatCommand : ProcessingCommandBase
    {
        public ChangePixelFormatCommand(PixelFormat pixelFormat) { PixelFormat = pixelFormat; }
        public PixelFormat PixelFormat { get; }

        protected internal override void Apply(VintasoftImage image)
        {
            switch (PixelFormat)
            {
                case PixelFormat.BlackWhite:
                case PixelFormat.Indexed1:
                    new ChangePixelFormatToBlackWhiteCommand().Apply(image);
                    image.SetPixelFormat(PixelFormat);
                    break;
                case PixelFormat.Gray8:
                case PixelFormat.Gray16:
                    new ChangePixelFormatToGrayscaleCommand(PixelFormat).Apply(image);
                    break;
                case PixelFormat.Indexed4:
                case PixelFormat.Indexed8:
                case PixelFormat.Bgr555:
                case PixelFormat.Bgr565:
                    // fewer levels per channel: 16 for 4-bit palettes, 32 for 5-bit channels
                    int levels = PixelFormat == PixelFormat.Indexed4 ? 4 : PixelFormat == PixelFormat.Indexed8 ? 8 : 32;
                    int step = 256 / levels;
                    ForEachPixel(image.Bitmap, (a, r, g, b) => Argb(255, r / step * step, g / step * step, b / step * step));
                    image.SetPixelFormat(PixelFormat);
                    break;
                // Bgr48 keeps 8 bits per channel here, unlike the library's 16; the pixels are
                // only made opaque.
                case PixelFormat.Bgr24:
                case PixelFormat.Bgr32:
                case PixelFormat.Bgr48:
                    ForEachPixel(image.Bitmap, (a, r, g, b) => Argb(255, r, g, b));
                    image.SetPixelFormat(PixelFormat);
                    break;
                case PixelFormat.Bgra32:
                case PixelFormat.Bgra64:
                    image.SetPixelFormat(PixelFormat);
                    break;
                default:
                    throw new ImageProcessingException($"Pixel format {PixelFormat} is not supported.");
            }
        }
    }

    /// <summary>Places the image on a canvas of the new size at the given point, the rest filled.</summary>
    public class ResizeCanvasCommand : ProcessingCommandBase
    {
        public ResizeCanvasCommand(int width, int height, Point imageLocation, System.Drawing.Color canvasColor)
        { Width = width; Height = height; ImageLocation = imageLocation; CanvasColor = canvasColor; }
        public int Width { get; }
        public int Height { get; }
        public Point ImageLocation { get; }
        public System.Drawing.Color CanvasColor { get; }

        protected internal override void Apply(VintasoftImage image)
        {
            var bitmap = VintasoftImage.NewBitmap(Width, Height, image.Resolution);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(CanvasColor);
                g.DrawImageUnscaled(image.Bitmap, ImageLocation.X, ImageLocation.Y);
            }
            image.SetBitmap(bitmap, image.PixelFormat);
        }
    }
}

namespace Vintasoft.Imaging.ImageProcessing.Color
{
    using Vintasoft.Imaging.ImageProcessing;

    public class InvertCommand : ProcessingCommandBase
    {
        protected internal override void Apply(VintasoftImage image)
        {
            ForEachPixel(image.Bitmap, (a, r, g, b) => Argb(a, 255 - r, 255 - g, 255 - b));
            if (!RestoreSourcePixelFormat) image.SetPixelFormat(image.PixelFormat);
        }
    }
}

namespace Vintasoft.Imaging.Utils
{
    public static class UnitOfMeasureConverter
    {
        private static double ToInches(double value, UnitOfMeasure unit, double resolution)
        {
            switch (unit)
            {
                case UnitOfMeasure.Pixels: return value / resolution;
                case UnitOfMeasure.DeviceIndependentPixels: return value / 96.0;
                case UnitOfMeasure.Inches: return value;
                case UnitOfMeasure.Millimeters: return value / 25.4;
                case UnitOfMeasure.Centimeters: return value / 2.54;
                case UnitOfMeasure.Points: return value / 72.0;
                case UnitOfMeasure.Twips: return value / 1440.0;
                case UnitOfMeasure.Emu: return value / 914400.0;
                default: throw new NotSupportedException(unit.ToString());
            }
        }

        public static double ConvertToDeviceIndependentPixels(double value, UnitOfMeasure unit, double resolution) => ToInches(value, unit, resolution) * 96.0;
        public static double ConvertToPixels(double value, UnitOfMeasure unit, double resolution) => ToInches(value, unit, resolution) * resolution;
        public static double ConvertToPoints(double value, UnitOfMeasure unit, double resolution) => ToInches(value, unit, resolution) * 72.0;
        public static double ConvertToInches(double value, UnitOfMeasure unit, double resolution) => ToInches(value, unit, resolution);
    }

    public static class GraphicsUtils
    {
        /// <summary>The bounding box of the transformed rectangle.</summary>
        public static RectangleF TransformRect(RectangleF rect, AffineMatrix matrix)
        {
            var pts = new[] { new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Bottom), new PointF(rect.Left, rect.Bottom) }
                .Select(matrix.Transform).ToArray();
            float x0 = pts.Min(p => p.X), y0 = pts.Min(p => p.Y), x1 = pts.Max(p => p.X), y1 = pts.Max(p => p.Y);
            return RectangleF.FromLTRB(x0, y0, x1, y1);
        }
    }

}

namespace Vintasoft.Imaging
{
    public static class GdiConverter
    {
        public static Matrix Convert(AffineMatrix m)
            => new Matrix((float)m.M11, (float)m.M12, (float)m.M21, (float)m.M22, (float)m.OffsetX, (float)m.OffsetY);
    }
}

namespace Vintasoft.Imaging.UI.VisualTools.UserInteraction
{
    public interface IInteractionController { }

    public interface IRectangularInteractiveObject
    {
        double RotationAngle { get; set; }
        void GetRectangle(out double x0, out double y0, out double x1, out double y1);
        void SetRectangle(double x0, double y0, double x1, double y1);
    }

    public class RectangularObjectTransformer : IInteractionController
    {
        public RectangularObjectTransformer(IRectangularInteractiveObject obj) { InteractiveObject = obj; }
        public IRectangularInteractiveObject InteractiveObject { get; }
        public bool CanMove { get; set; } = true;
        public bool CanResize { get; set; } = true;
        public bool CanRotate { get; set; } = true;
        public bool HideInteractionPointsWhenMoving { get; set; }
    }
}
