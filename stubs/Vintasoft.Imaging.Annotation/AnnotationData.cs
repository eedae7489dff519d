// Stand-in for VintaSoft Annotation: annotation data. Coordinates are device independent pixels
// (1/96 inch); Location is the centre of the annotation, Rotation is in degrees around it.
// Serialization keeps the state under named keys (ISerializable), and CopyTo copies every field of
// the source's type chain, so subclasses keep their own state in clones.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Vintasoft.Imaging.Annotation
{
    public enum AnnotationFontUnit { Display, Document, Inch, Millimeter, Point, DeviceIndependentPixel }

    public enum AnnotationPenDashStyle { Solid, Dash, Dot, DashDot, DashDotDot, Custom }

    [Serializable]
    public abstract class AnnotationBrush : ICloneable
    {
        public abstract object Clone();
    }

    [Serializable]
    public class AnnotationSolidBrush : AnnotationBrush
    {
        public AnnotationSolidBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override object Clone() => new AnnotationSolidBrush(Color);
    }

    [Serializable]
    public class AnnotationPen : ICloneable
    {
        public AnnotationPen(Color color, float width) { Color = color; Width = width; }
        public Color Color { get; set; }
        public float Width { get; set; }
        public AnnotationPenDashStyle DashStyle { get; set; }
        public object Clone() => new AnnotationPen(Color, Width) { DashStyle = DashStyle };
    }

    /// <summary>A font; the size is in points.</summary>
    [Serializable]
    public class AnnotationFont : ICloneable
    {
        public AnnotationFont(string familyName, float size) : this(familyName, size, false, false, false, false) { }
        public AnnotationFont(string familyName, float size, bool bold, bool italic, bool strikeout, bool underline)
        { FamilyName = familyName; Size = size; Bold = bold; Italic = italic; Strikeout = strikeout; Underline = underline; }
        public string FamilyName { get; set; }
        public float Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Strikeout { get; set; }
        public bool Underline { get; set; }
        public object Clone() => MemberwiseClone();

        /// <summary>A GDI+ font whose em size is the point size in device independent pixels.</summary>
        internal Font ToGdiFont()
        {
            var style = (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0) | (Strikeout ? FontStyle.Strikeout : 0) | (Underline ? FontStyle.Underline : 0);
            return new Font(FamilyName ?? "Arial", Math.Max(0.1f, Size * 96f / 72f), style, GraphicsUnit.Pixel);
        }
    }

    [Serializable]
    public abstract class AnnotationData : ICloneable, ISerializable, IDisposable
    {
        private PointF _location;
        private SizeF _size;
        private float _rotation;
        private bool _border = true;
        private AnnotationBrush _fillBrush;
        private AnnotationPen _outline = new AnnotationPen(Color.Black, 1);
        private bool _canMove = true, _canResize = true, _canRotate = true, _canMirror = true;
        private bool _horizontalMirrored, _verticalMirrored;
        private PointF _shadowOffset;

        protected AnnotationData() { }

        protected AnnotationData(SerializationInfo info, StreamingContext context)
        {
            _location = (PointF)info.GetValue("Location", typeof(PointF));
            _size = (SizeF)info.GetValue("Size", typeof(SizeF));
            _rotation = info.GetSingle("Rotation");
            _border = info.GetBoolean("Border");
            _fillBrush = (AnnotationBrush)info.GetValue("FillBrush", typeof(AnnotationBrush));
            _outline = (AnnotationPen)info.GetValue("Outline", typeof(AnnotationPen));
            _horizontalMirrored = info.GetBoolean("HorizontalMirrored");
            _verticalMirrored = info.GetBoolean("VerticalMirrored");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Location", Location);
            info.AddValue("Size", Size);
            info.AddValue("Rotation", Rotation);
            info.AddValue("Border", Border);
            info.AddValue("FillBrush", FillBrush, typeof(AnnotationBrush));
            info.AddValue("Outline", Outline, typeof(AnnotationPen));
            info.AddValue("HorizontalMirrored", _horizontalMirrored);
            info.AddValue("VerticalMirrored", _verticalMirrored);
        }

        public Guid Guid { get; private set; } = Guid.NewGuid();
        public virtual PointF Location { get => _location; set => _location = value; }
        public virtual SizeF Size { get => _size; set => _size = value; }
        public virtual float Rotation { get => _rotation; set => _rotation = value; }
        public virtual bool Border { get => _border; set => _border = value; }
        public virtual AnnotationBrush FillBrush { get => _fillBrush; set => _fillBrush = value; }
        public virtual AnnotationPen Outline { get => _outline; set => _outline = value; }
        public virtual bool CanMove { get => _canMove; set => _canMove = value; }
        public virtual bool CanResize { get => _canResize; set => _canResize = value; }
        public virtual bool CanRotate { get => _canRotate; set => _canRotate = value; }
        public virtual bool CanMirror { get => _canMirror; set => _canMirror = value; }
        public virtual bool HorizontalMirrored { get => _horizontalMirrored; set => _horizontalMirrored = value; }
        public virtual bool VerticalMirrored { get => _verticalMirrored; set => _verticalMirrored = value; }
        public PointF ShadowOffset { get => _shadowOffset; set => _shadowOffset = value; }
        public bool IsInitializing { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>The bounding box of the annotation in image (device independent pixel) space.</summary>
        public RectangleF GetBoundingBox() => GetBoundingBox(Location, Size, Rotation);

        public virtual RectangleF GetBoundingBox(PointF location, SizeF size, float rotation)
        {
            var pts = new[] { new PointF(-size.Width / 2, -size.Height / 2), new PointF(size.Width / 2, -size.Height / 2),
                              new PointF(size.Width / 2, size.Height / 2), new PointF(-size.Width / 2, size.Height / 2) };
            AnnotationsMath.RotatePointsAt(pts, PointF.Empty, rotation);
            AnnotationsMath.TranslatePoints(pts, location.X, location.Y);
            return AnnotationsMath.GetBoundingBox(pts);
        }

        public abstract object Clone();

        /// <summary>Copies the state of this annotation (every field of its type chain) to the target.</summary>
        public virtual void CopyTo(AnnotationData target)
        {
            for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (!t.IsInstanceOfType(target)) continue;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.Name == "<Guid>k__BackingField") continue;
                    object value = field.GetValue(this);
                    if (value is ICloneable cloneable && !(value is string)) value = cloneable.Clone();
                    field.SetValue(target, value);
                }
            }
        }

        public virtual void Dispose() { IsDisposed = true; }
    }

    [Serializable]
    public class RectangleAnnotationData : AnnotationData
    {
        public RectangleAnnotationData() { }
        public RectangleAnnotationData(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override object Clone() { var d = new RectangleAnnotationData(); CopyTo(d); return d; }
    }

    [Serializable]
    public class TextAnnotationData : RectangleAnnotationData
    {
        private string _text;
        private AnnotationFont _font = new AnnotationFont("Arial", 12);
        private AnnotationBrush _fontBrush = new AnnotationSolidBrush(Color.Black);
        private AnchorType _textAlign = AnchorType.Left | AnchorType.Top;
        private PaddingF _textPadding;
        private bool _autoSize;

        public TextAnnotationData() { }

        public TextAnnotationData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _text = info.GetString("Text");
            _font = (AnnotationFont)info.GetValue("Font", typeof(AnnotationFont));
            _fontBrush = (AnnotationBrush)info.GetValue("FontBrush", typeof(AnnotationBrush));
            _textAlign = (AnchorType)info.GetInt32("TextAlign");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Text", _text);
            info.AddValue("Font", _font, typeof(AnnotationFont));
            info.AddValue("FontBrush", _fontBrush, typeof(AnnotationBrush));
            info.AddValue("TextAlign", (int)_textAlign);
        }

        public string Text { get => _text; set => _text = value; }
        public AnnotationFont Font { get => _font; set => _font = value; }
        public AnnotationBrush FontBrush { get => _fontBrush; set => _fontBrush = value; }
        public AnchorType TextAlign { get => _textAlign; set => _textAlign = value; }
        public PaddingF TextPadding { get => _textPadding; set => _textPadding = value; }

        /// <summary>
        /// While set, the size follows the text: the measured text plus the padding. Clearing it
        /// keeps the last measured size.
        /// </summary>
        public bool AutoSize
        {
            get => _autoSize;
            set
            {
                if (_autoSize && !value) base.Size = MeasureSize();
                _autoSize = value;
            }
        }

        public override SizeF Size
        {
            get => _autoSize ? MeasureSize() : base.Size;
            set => base.Size = value;
        }

        private SizeF MeasureSize()
        {
            if (string.IsNullOrEmpty(_text) || _font == null) return base.Size;
            SizeF text = TextMeasure.Measure(_text, _font);
            return new SizeF(text.Width + _textPadding.Left + _textPadding.Right, text.Height + _textPadding.Top + _textPadding.Bottom);
        }

        public override object Clone() { var d = new TextAnnotationData(); CopyTo(d); return d; }
    }

    [Serializable]
    public class StampAnnotationData : TextAnnotationData
    {
        public StampAnnotationData() { }
        public StampAnnotationData(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>When set, the text is drawn as an outline only.</summary>
        public bool FontTransparent { get; set; }
        public override object Clone() { var d = new StampAnnotationData(); CopyTo(d); return d; }
    }

    /// <summary>A line between two points (image space); Location is its middle.</summary>
    [Serializable]
    public class LineAnnotationData : AnnotationData
    {
        private PointF _start, _end;

        public LineAnnotationData() { }

        public LineAnnotationData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _start = (PointF)info.GetValue("StartPoint", typeof(PointF));
            _end = (PointF)info.GetValue("EndPoint", typeof(PointF));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("StartPoint", _start);
            info.AddValue("EndPoint", _end);
        }

        public PointF StartPoint { get => _start; set => _start = value; }
        public PointF EndPoint { get => _end; set => _end = value; }

        public override PointF Location
        {
            get => new PointF((_start.X + _end.X) / 2, (_start.Y + _end.Y) / 2);
            set
            {
                var old = Location;
                float dx = value.X - old.X, dy = value.Y - old.Y;
                _start = new PointF(_start.X + dx, _start.Y + dy);
                _end = new PointF(_end.X + dx, _end.Y + dy);
            }
        }

        public override SizeF Size
        {
            get => new SizeF(Math.Abs(_end.X - _start.X), Math.Abs(_end.Y - _start.Y));
            set { }
        }

        public override object Clone() { var d = new LineAnnotationData(); CopyTo(d); return d; }
    }

    /// <summary>A polygon whose points are in image space; Location and Size are its bounding box.</summary>
    [Serializable]
    public class PolygonAnnotationData : AnnotationData
    {
        private PointF[] _points = new PointF[0];

        public PolygonAnnotationData() { }

        public PolygonAnnotationData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _points = (PointF[])info.GetValue("Points", typeof(PointF[]));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Points", _points);
        }

        public PointF[] Points { get => _points; set => _points = value ?? new PointF[0]; }

        public override PointF Location
        {
            get { var b = AnnotationsMath.GetBoundingBox(_points); return new PointF(b.X + b.Width / 2, b.Y + b.Height / 2); }
            set
            {
                var old = Location;
                _points = _points.Select(p => new PointF(p.X + value.X - old.X, p.Y + value.Y - old.Y)).ToArray();
            }
        }

        public override SizeF Size
        {
            get => AnnotationsMath.GetBoundingBox(_points).Size;
            set
            {
                var old = Size;
                if (old.Width == 0 || old.Height == 0) return;
                var c = Location;
                _points = _points.Select(p => new PointF(c.X + (p.X - c.X) * value.Width / old.Width, c.Y + (p.Y - c.Y) * value.Height / old.Height)).ToArray();
            }
        }

        public override object Clone() { var d = new PolygonAnnotationData(); CopyTo(d); return d; }
    }

    public static class AnnotationsMath
    {
        public static void RotatePointsAt(PointF[] points, PointF center, float angle)
        {
            if (angle == 0) return;
            double r = angle * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            for (int i = 0; i < points.Length; i++)
            {
                double x = points[i].X - center.X, y = points[i].Y - center.Y;
                points[i] = new PointF((float)(center.X + x * c - y * s), (float)(center.Y + x * s + y * c));
            }
        }

        public static void ScalePoints(PointF[] points, float sx, float sy)
        {
            for (int i = 0; i < points.Length; i++) points[i] = new PointF(points[i].X * sx, points[i].Y * sy);
        }

        public static void TranslatePoints(PointF[] points, float dx, float dy)
        {
            for (int i = 0; i < points.Length; i++) points[i] = new PointF(points[i].X + dx, points[i].Y + dy);
        }

        public static RectangleF GetBoundingBox(PointF[] points)
        {
            if (points == null || points.Length == 0) return RectangleF.Empty;
            float x0 = points.Min(p => p.X), y0 = points.Min(p => p.Y), x1 = points.Max(p => p.X), y1 = points.Max(p => p.Y);
            return RectangleF.FromLTRB(x0, y0, x1, y1);
        }
    }

    internal static class TextMeasure
    {
        private static readonly Bitmap Surface = CreateSurface();
        private static Bitmap CreateSurface() { var b = new Bitmap(1, 1); b.SetResolution(96, 96); return b; }

        public static SizeF Measure(string text, AnnotationFont font)
        {
            lock (Surface)
            using (var g = Graphics.FromImage(Surface))
            using (var f = font.ToGdiFont())
            {
                g.PageUnit = GraphicsUnit.Pixel;
                return g.MeasureString(text, f, PointF.Empty, StringFormat.GenericTypographic);
            }
        }
    }
}
