// Stand-in for VintaSoft Imaging: resolution, pixel formats, units, anchors, paddings, matrices,
// global settings (licence registration, which always refuses) and event arguments.
using System;
using System.Drawing;

namespace Vintasoft.Imaging
{
    public struct Resolution
    {
        public Resolution(float horizontal, float vertical) { Horizontal = horizontal; Vertical = vertical; }
        public float Horizontal { get; set; }
        public float Vertical { get; set; }
        public override string ToString() => $"{Horizontal}x{Vertical}";
    }

    /// <summary>Ordered by colour depth, so the smaller value is the poorer format.</summary>
    public enum PixelFormat
    {
        Undefined = 0, BlackWhite, Indexed1, Indexed4, Indexed8, Gray8, Bgr555, Bgr565, Gray16, Bgr24, Bgr32, Bgra32, Bgr48, Bgra64
    }

    public enum UnitOfMeasure { Pixels, DeviceIndependentPixels, Inches, Millimeters, Centimeters, Points, Twips, Emu }

    [Flags]
    public enum AnchorType { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8, Center = 16 }

    public struct PaddingF
    {
        public static readonly PaddingF Empty = new PaddingF(0);
        public PaddingF(float all) : this(all, all, all, all) { }
        public PaddingF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    /// <summary>Affine matrix (M11 M12 / M21 M22 / OffsetX OffsetY), row-vector convention.</summary>
    public class AffineMatrix
    {
        public AffineMatrix() : this(1, 0, 0, 1, 0, 0) { }
        public AffineMatrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        { M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY; }
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public static AffineMatrix CreateScaling(double sx, double sy) => new AffineMatrix(sx, 0, 0, sy, 0, 0);
        public static AffineMatrix CreateTranslation(double dx, double dy) => new AffineMatrix(1, 0, 0, 1, dx, dy);
        public static AffineMatrix CreateRotation(double degrees)
        {
            double r = degrees * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            return new AffineMatrix(c, s, -s, c, 0, 0);
        }

        /// <summary>a * b applies a first, then b.</summary>
        public static AffineMatrix operator *(AffineMatrix a, AffineMatrix b) => new AffineMatrix(
            a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
            a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
            a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);

        /// <summary>Appends a scaling (applied after this transform).</summary>
        public void Scale(double sx, double sy)
        {
            var r = this * CreateScaling(sx, sy);
            M11 = r.M11; M12 = r.M12; M21 = r.M21; M22 = r.M22; OffsetX = r.OffsetX; OffsetY = r.OffsetY;
        }

        public PointF Transform(PointF p) => new PointF(
            (float)(p.X * M11 + p.Y * M21 + OffsetX), (float)(p.X * M12 + p.Y * M22 + OffsetY));

        public AffineMatrix Invert()
        {
            double det = M11 * M22 - M12 * M21;
            var inv = new AffineMatrix(M22 / det, -M12 / det, -M21 / det, M11 / det, 0, 0);
            inv.OffsetX = -(OffsetX * inv.M11 + OffsetY * inv.M21);
            inv.OffsetY = -(OffsetX * inv.M12 + OffsetY * inv.M22);
            return inv;
        }
    }

    public abstract class PointFTransform
    {
        public abstract PointF TransformPoint(PointF point);
        public void TransformPoints(PointF[] points)
        {
            for (int i = 0; i < points.Length; i++) points[i] = TransformPoint(points[i]);
        }
    }

    public class PointFAffineTransform : PointFTransform
    {
        private readonly AffineMatrix _matrix;
        private PointFAffineTransform(AffineMatrix matrix) { _matrix = matrix; }
        public static PointFAffineTransform FromMatrix(AffineMatrix matrix) => new PointFAffineTransform(matrix);
        public AffineMatrix Matrix => _matrix;
        public override PointF TransformPoint(PointF point) => _matrix.Transform(point);
    }

    public class ImagingException : Exception
    {
        public ImagingException(string message) : base(message) { }
    }

    /// <summary>
    /// Global settings. Registration of the components is a licence check: this stand-in holds no
    /// licence store and refuses every registration.
    /// </summary>
    public static class ImagingGlobalSettings
    {
        public static string ServerName { get; set; }

        private static void Refuse(string component)
            => throw new ImagingException($"{component}: the registration data is not valid (no licence can be verified here).");

        /// <summary>
        /// Unlike the library, which accepts valid registration data, every Register call here
        /// throws ImagingException whatever its arguments.
        /// </summary>
        public static void RegisterImaging(string user, string email, string registrationCode) => Refuse("VintaSoft Imaging");
        public static void RegisterAnnotation(string registrationCode) => Refuse("VintaSoft Annotation");
        public static void RegisterPdfReader(string registrationCode) => Refuse("VintaSoft PDF Reader");
        public static void RegisterPdfWriter(string registrationCode) => Refuse("VintaSoft PDF Writer");
        public static void RegisterJbig2(string registrationCode) => Refuse("VintaSoft JBIG2");
        public static void RegisterJpeg2000(string registrationCode) => Refuse("VintaSoft JPEG2000");
        public static void RegisterOcr(string registrationCode) => Refuse("VintaSoft OCR");
        public static void RegisterDocCleanup(string registrationCode) => Refuse("VintaSoft Document Cleanup");
    }

    public static class ImagingEnvironment
    {
        /// <summary>The screen resolution; no screen here, so the standard 96 DPI.</summary>
        public static Resolution ScreenResolution { get; set; } = new Resolution(96, 96);
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progress) { Progress = progress; }
        public int Progress { get; }
        public bool Cancel { get; set; }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(VintasoftImage image, int index) { Image = image; ImageIndex = index; }
        public VintasoftImage Image { get; }
        public int ImageIndex { get; }
    }

    public class RenderingSettings
    {
        public RenderingSettings(Resolution resolution) { Resolution = resolution; }
        public Resolution Resolution { get; set; }
        public bool OptimizeImageDrawing { get; set; } = true;
    }

    /// <summary>The surface on which annotations and visual tools are drawn.</summary>
    public class DrawingSurface
    {
        public DrawingSurface(Resolution resolution, float scale = 1f) { ImageResolution = resolution; Scale = scale; }
        public Resolution ImageResolution { get; }
        public float Scale { get; }
    }
}
