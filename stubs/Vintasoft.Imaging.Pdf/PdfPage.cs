// Stand-in for VintaSoft PDF: the page tree (page, resources, annotations, fonts), the page
// graphics and the content editor. A page keeps what is drawn on it as a list of drawing steps in
// page space (points, y up), which its rendering replays on a white page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Utils;

namespace Vintasoft.Imaging.Pdf.Tree
{
    public class PdfPage
    {
        internal readonly List<Action<Graphics, AffineMatrix>> Content = new List<Action<Graphics, AffineMatrix>>();

        internal PdfPage(PdfDocument document, RectangleF mediaBox)
        {
            Document = document;
            MediaBox = mediaBox;
        }

        public PdfDocument Document { get; }
        public RectangleF MediaBox { get; set; }
        public int Rotate { get; set; }
        public SizeF Size => MediaBox.Size;
        public Resolution DefaultResolution => new Resolution(72, 72);
        public PdfAnnotationList Annotations { get; } = new PdfAnnotationList();

        public PdfGraphics GetGraphics() => PdfGraphics.FromPage(this);

        /// <summary>Image pixels (y down) at the resolution to page points (y up).</summary>
        public AffineMatrix GetTransformFromImageSpaceToPageSpace(Resolution resolution)
            => new AffineMatrix(72.0 / resolution.Horizontal, 0, 0, -72.0 / resolution.Vertical, MediaBox.X, MediaBox.Y + MediaBox.Height);

        public AffineMatrix GetTransformFromPageSpaceToImageSpace(Resolution resolution)
            => GetTransformFromImageSpaceToPageSpace(resolution).Invert();

        // The plain model interprets no content stream of the source file, so there is no text,
        // XObject, vector graphics or image of the source to remove from an area.
        public void RemoveText(RectangleF[] regions) { }
        public void RemoveXObjects(bool removeImages, bool removeForms, bool removeInvisible, RectangleF[] regions) { }
        public void RemoveVectorGraphics(RectangleF[] regions) { }
        public void ClearImages(RectangleF[] regions) { }

        /// <summary>Renders the page: white, with its drawing steps and annotation appearances.</summary>
        internal Bitmap Render(Resolution resolution)
        {
            int width = (int)Math.Round(MediaBox.Width * resolution.Horizontal / 72.0);
            int height = (int)Math.Round(MediaBox.Height * resolution.Vertical / 72.0);
            var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bitmap.SetResolution(resolution.Horizontal, resolution.Vertical);
            var toImage = GetTransformFromPageSpaceToImageSpace(resolution);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (var step in Content) step(g, toImage);
                foreach (var annotation in Annotations)
                    annotation.Appearance?.Invoke(g, toImage);
            }
            return bitmap;
        }
    }

    public class PdfResource { }

    public class PdfFormXObjectResource : PdfResource
    {
        internal readonly List<Action<Graphics, AffineMatrix>> Content;

        /// <summary>A form holding the page's content, its bounding box the page's media box.</summary>
        public PdfFormXObjectResource(PdfDocument document, PdfPage page)
        {
            Document = document;
            BoundingBox = page.MediaBox;
            Content = new List<Action<Graphics, AffineMatrix>>(page.Content);
        }

        public PdfFormXObjectResource(PdfDocument document, PdfFormXObjectResource form)
        {
            Document = document;
            BoundingBox = form.BoundingBox;
            Content = new List<Action<Graphics, AffineMatrix>>(form.Content);
        }

        public PdfDocument Document { get; }
        public RectangleF BoundingBox { get; set; }
    }
}

namespace Vintasoft.Imaging.Pdf.Tree.Annotations
{
    public class PdfAnnotation
    {
        /// <summary>Draws the appearance; the matrix maps page space to the target pixels.</summary>
        internal Action<Graphics, AffineMatrix> Appearance;

        internal PdfAnnotation(RectangleF rectangle, Action<Graphics, AffineMatrix> appearance)
        {
            Rectangle = rectangle;
            Appearance = appearance;
        }

        public RectangleF Rectangle { get; set; }
        public object Appearances => Appearance;
    }

    public class PdfRectangularAnnotation : PdfAnnotation
    {
        internal PdfRectangularAnnotation(RectangleF rectangle, Action<Graphics, AffineMatrix> appearance) : base(rectangle, appearance) { }
    }

    public class PdfPolygonAnnotation : PdfAnnotation
    {
        internal PdfPolygonAnnotation(RectangleF rectangle, PointF[] points, Action<Graphics, AffineMatrix> appearance) : base(rectangle, appearance)
        { Points = points; }
        public PointF[] Points { get; set; }
    }

    public class PdfAnnotationList : IEnumerable<PdfAnnotation>
    {
        private readonly List<PdfAnnotation> _items = new List<PdfAnnotation>();
        public int Count => _items.Count;
        public void Add(PdfAnnotation annotation) => _items.Add(annotation);
        public bool Remove(PdfAnnotation annotation) => _items.Remove(annotation);
        public PdfAnnotation[] ToArray() => _items.ToArray();
        public IEnumerator<PdfAnnotation> GetEnumerator() => new List<PdfAnnotation>(_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Vintasoft.Imaging.Pdf.Tree.Fonts
{
    public enum PdfStandardFontType { Helvetica, HelveticaBold, TimesRoman, Courier }

    public class PdfFont
    {
        internal PdfFont(string familyName) { FamilyName = familyName; }
        public string FamilyName { get; }
    }

    public class PdfFontManager
    {
        /// <summary>A font from a TrueType file; null when the file is not there.</summary>
        public PdfFont CreateSimpleFontFromTrueTypeFont(string filename)
            => File.Exists(filename) ? new PdfFont(Path.GetFileNameWithoutExtension(filename)) : null;

        public PdfFont GetStandardFont(PdfStandardFontType type)
            => new PdfFont(type == PdfStandardFontType.TimesRoman ? "Times New Roman" : type == PdfStandardFontType.Courier ? "Courier New" : "Arial");
    }
}

namespace Vintasoft.Imaging.Pdf.Drawing
{
    using Vintasoft.Imaging.Pdf.Tree;
    using Vintasoft.Imaging.Pdf.Tree.Fonts;

    public enum PdfGraphicsCreationMode { Append, AppendBelow, ReplaceContent }
    public enum GraphicsStateBlendMode { Normal, Multiply, Screen, Color, Luminosity }

    [Flags]
    public enum PdfContentAlignment { Left = 1, Right = 2, Top = 4, Bottom = 8 }

    public class PdfBrush
    {
        public PdfBrush(Color color) : this(color, GraphicsStateBlendMode.Normal) { }
        public PdfBrush(Color color, GraphicsStateBlendMode blendMode) { Color = color; BlendMode = blendMode; }
        public Color Color { get; }
        public GraphicsStateBlendMode BlendMode { get; }
    }

    public class PdfPen : IDisposable
    {
        public PdfPen(Color color, float width) { Color = color; Width = width; }
        public Color Color { get; }
        public float Width { get; }
        public float[] DashPattern { get; set; }
        public void Dispose() { }
    }

    /// <summary>Draws on a page (or form) in page space; each drawing becomes a step of its content.</summary>
    public class PdfGraphics : IDisposable
    {
        private readonly List<Action<Graphics, AffineMatrix>> _target;
        private readonly List<Action<Graphics, AffineMatrix>> _below;

        private PdfGraphics(List<Action<Graphics, AffineMatrix>> target, PdfGraphicsCreationMode mode)
        {
            _target = target;
            if (mode == PdfGraphicsCreationMode.ReplaceContent) target.Clear();
            if (mode == PdfGraphicsCreationMode.AppendBelow) _below = new List<Action<Graphics, AffineMatrix>>();
        }

        public static PdfGraphics FromPage(PdfPage page) => FromPage(page, PdfGraphicsCreationMode.Append);
        public static PdfGraphics FromPage(PdfPage page, PdfGraphicsCreationMode mode) => new PdfGraphics(page.Content, mode);
        public static PdfGraphics FromForm(PdfFormXObjectResource form) => new PdfGraphics(form.Content, PdfGraphicsCreationMode.Append);

        private void Add(Action<Graphics, AffineMatrix> step) => (_below ?? _target).Add(step);

        private static RectangleF ToImage(RectangleF rect, AffineMatrix m) => GraphicsUtils.TransformRect(rect, m);

        public void FillRectangle(PdfBrush brush, RectangleF rect)
        {
            // A "Color" blend takes the hue of the brush over what lies below; the plain renderer
            // draws nothing for it.
            if (brush.BlendMode == GraphicsStateBlendMode.Color)
                Add((g, m) => { });
            else
                Add((g, m) => { using (var b = new SolidBrush(brush.Color)) g.FillRectangle(b, ToImage(rect, m)); });
        }

        public void DrawLine(PdfPen pen, PointF p1, PointF p2)
            => Add((g, m) => { using (var p = new Pen(pen.Color, (float)(pen.Width * Math.Abs(m.M11)))) g.DrawLine(p, m.Transform(p1), m.Transform(p2)); });

        public void DrawString(string text, PdfFont font, float size, PdfBrush brush, RectangleF rect, PdfContentAlignment alignment, bool wordWrap)
        {
            Add((g, m) =>
            {
                var target = ToImage(rect, m);
                using (var f = new Font(font.FamilyName, Math.Max(0.1f, (float)(size * Math.Abs(m.M11))), GraphicsUnit.Pixel))
                using (var b = new SolidBrush(brush.Color))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    if (!wordWrap) format.FormatFlags |= StringFormatFlags.NoWrap;
                    g.DrawString(text, f, b, target, format);
                }
            });
        }

        public void DrawAnnotation(PdfAnnotation annotation)
        {
            var appearance = annotation.Appearance;
            if (appearance != null) Add(appearance);
        }

        /// <summary>Draws the form's content scaled from its bounding box into the rectangle.</summary>
        public void DrawForm(PdfFormXObjectResource form, RectangleF rect)
        {
            var content = new List<Action<Graphics, AffineMatrix>>(form.Content);
            var box = form.BoundingBox;
            var fit = AffineMatrix.CreateTranslation(-box.X, -box.Y)
                * AffineMatrix.CreateScaling(rect.Width / box.Width, rect.Height / box.Height)
                * AffineMatrix.CreateTranslation(rect.X, rect.Y);
            Add((g, m) => { foreach (var step in content) step(g, fit * m); });
        }

        public void Dispose()
        {
            if (_below != null) _target.InsertRange(0, _below);
        }
    }
}

namespace Vintasoft.Imaging.Pdf.Content
{
    using Vintasoft.Imaging.Pdf.Tree;

    public class ContentXObject
    {
        public PdfResource XObjectResource { get; internal set; }
    }

    /// <summary>Finds and edits the XObjects drawn on a page; the plain model draws none.</summary>
    public class PdfContentXObjectEditor : IDisposable
    {
        public PdfContentXObjectEditor(PdfPage page, bool includeImages, bool includeForms) { Page = page; }
        public PdfPage Page { get; }
        public IEnumerable<ContentXObject> FindXObjects(RectangleF[] regions) => new ContentXObject[0];
        public void DuplicateXObjectResource(ContentXObject xObject) { }
        public void SaveChanges() { }
        public void Dispose() { }
    }
}
