// Stand-in for VintaSoft Annotation UI: annotation views (which draw an annotation with GDI+),
// the factory that picks the view of a data type, and the interaction helpers the views use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Vintasoft.Imaging.Annotation.Utils;
using Vintasoft.Imaging.UI.VisualTools.UserInteraction;
using Vintasoft.Imaging.Utils;

namespace Vintasoft.Imaging.Annotation.UI
{
    public static class AnnotationViewFactory
    {
        private static readonly Dictionary<Type, Type> Views = new Dictionary<Type, Type>
        {
            { typeof(RectangleAnnotationData), typeof(RectangleAnnotationView) },
            { typeof(TextAnnotationData), typeof(TextAnnotationView) },
            { typeof(StampAnnotationData), typeof(StampAnnotationView) },
            { typeof(LineAnnotationData), typeof(LineAnnotationView) },
            { typeof(PolygonAnnotationData), typeof(PolygonAnnotationView) },
        };

        public static void RegisterViewForAnnotationData(Type annotationDataType, Type annotationViewType)
        {
            lock (Views) Views[annotationDataType] = annotationViewType;
        }

        /// <summary>The view registered for the data type, or for its nearest registered base type.</summary>
        public static AnnotationView CreateView(AnnotationData data)
        {
            lock (Views)
                for (Type t = data.GetType(); t != null; t = t.BaseType)
                    if (Views.TryGetValue(t, out var view))
                        return (AnnotationView)Activator.CreateInstance(view, data);
            throw new ImagingException($"No view is registered for {data.GetType().Name}.");
        }
    }

    public abstract class AnnotationView : ICloneable
    {
        private IInteractionController _transformer;

        protected AnnotationView(AnnotationData data) { Data = data; }

        public AnnotationData Data { get; }
        public PointF Location { get => Data.Location; set => Data.Location = value; }
        public SizeF Size { get => Data.Size; set => Data.Size = value; }
        public float Rotation { get => Data.Rotation; set => Data.Rotation = value; }
        public bool Border { get => Data.Border; set => Data.Border = value; }
        public AnnotationPen Outline { get => Data.Outline; set => Data.Outline = value; }
        public AnnotationBrush FillBrush { get => Data.FillBrush; set => Data.FillBrush = value; }
        public bool HorizontalMirrored { get => Data.HorizontalMirrored; set => Data.HorizontalMirrored = value; }
        public bool VerticalMirrored { get => Data.VerticalMirrored; set => Data.VerticalMirrored = value; }

        public IInteractionController Builder { get; set; }

        public IInteractionController Transformer
        {
            get => _transformer;
            set { _transformer = value; if (value != null) SetInteractionControllerProperties(value); }
        }

        public event EventHandler StateChanged;
        protected virtual void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void SetInteractionControllerProperties(IInteractionController controller) { }

        /// <summary>Content space (origin at the annotation centre) to image space.</summary>
        public virtual AffineMatrix GetTransformFromContentToImageSpace()
            => AffineMatrix.CreateRotation(Rotation) * AffineMatrix.CreateTranslation(Location.X, Location.Y);

        public virtual bool IsPointOnFigure(PointF point, bool ignoreContainmentCheckDistance = false)
            => Data.GetBoundingBox().Contains(point);

        public virtual RectangleF GetDrawingBox(DrawingSurface drawingSurface) => Data.GetBoundingBox();

        public abstract object Clone();

        /// <summary>Draws the annotation; the graphics are in image (device independent pixel) space.</summary>
        internal virtual void Draw(Graphics g, DrawingSurface drawingSurface)
        {
            var state = g.Save();
            try
            {
                using (var m = GdiConverter.Convert(GetTransformFromContentToImageSpace()))
                    g.MultiplyTransform(m);
                DrawInContentSpace(g, drawingSurface);
            }
            finally { g.Restore(state); }
        }

        protected virtual void DrawInContentSpace(Graphics g, DrawingSurface drawingSurface)
        {
            var rect = new RectangleF(-Size.Width / 2, -Size.Height / 2, Size.Width, Size.Height);
            using (var brush = AnnotationGdiConverter.CreateDrawingBrush(FillBrush))
                if (brush != null) g.FillRectangle(brush, rect);
            if (Border && Outline != null)
                using (var pen = AnnotationGdiConverter.CreateDrawingPen(Outline))
                    g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }
    }

    public class RectangleAnnotationView : AnnotationView
    {
        public RectangleAnnotationView(RectangleAnnotationData data) : base(data) { }
        public override object Clone() => new RectangleAnnotationView((RectangleAnnotationData)Data.Clone());
    }

    public class TextAnnotationView : RectangleAnnotationView
    {
        public TextAnnotationView(TextAnnotationData data) : base(data) { }
        public override object Clone() => new TextAnnotationView((TextAnnotationData)Data.Clone());

        protected override void DrawInContentSpace(Graphics g, DrawingSurface drawingSurface)
        {
            base.DrawInContentSpace(g, drawingSurface);
            var data = (TextAnnotationData)Data;
            if (string.IsNullOrEmpty(data.Text)) return;
            var p = data.TextPadding;
            var rect = new RectangleF(-Size.Width / 2 + p.Left, -Size.Height / 2 + p.Top,
                Size.Width - p.Left - p.Right, Size.Height - p.Top - p.Bottom);
            var format = new StringFormat(StringFormat.GenericTypographic)
            {
                Alignment = (data.TextAlign & AnchorType.Right) != 0 ? StringAlignment.Far
                    : (data.TextAlign & AnchorType.Left) != 0 ? StringAlignment.Near : StringAlignment.Center,
                LineAlignment = (data.TextAlign & AnchorType.Bottom) != 0 ? StringAlignment.Far
                    : (data.TextAlign & AnchorType.Top) != 0 ? StringAlignment.Near : StringAlignment.Center,
            };
            using (format)
            using (var font = data.Font.ToGdiFont())
            using (var brush = AnnotationGdiConverter.CreateDrawingBrush(data.FontBrush))
            {
                if (brush == null) return;
                if (data is StampAnnotationData stamp && stamp.FontTransparent)
                {
                    using (var path = new GraphicsPath())
                    using (var pen = new Pen(brush, 1))
                    {
                        path.AddString(data.Text, font.FontFamily, (int)font.Style, font.Size, rect, format);
                        g.DrawPath(pen, path);
                    }
                }
                else
                    g.DrawString(data.Text, font, brush, rect, format);
            }
        }
    }

    public class StampAnnotationView : TextAnnotationView
    {
        public StampAnnotationView(StampAnnotationData data) : base(data) { }
        public override object Clone() => new StampAnnotationView((StampAnnotationData)Data.Clone());
    }

    public class LineAnnotationView : AnnotationView
    {
        public LineAnnotationView(LineAnnotationData data) : base(data) { }
        protected virtual float ContainmentCheckDistance => 3f;
        public override object Clone() => new LineAnnotationView((LineAnnotationData)Data.Clone());

        internal override void Draw(Graphics g, DrawingSurface drawingSurface)
        {
            var data = (LineAnnotationData)Data;
            if (data.Outline == null) return;
            using (var pen = AnnotationGdiConverter.CreateDrawingPen(data.Outline))
                g.DrawLine(pen, data.StartPoint, data.EndPoint);
        }
    }

    public class PolygonAnnotationView : AnnotationView
    {
        public PolygonAnnotationView(PolygonAnnotationData data) : base(data) { }
        public override object Clone() => new PolygonAnnotationView((PolygonAnnotationData)Data.Clone());

        internal override void Draw(Graphics g, DrawingSurface drawingSurface)
        {
            var data = (PolygonAnnotationData)Data;
            if (data.Points.Length < 3) return;
            using (var brush = AnnotationGdiConverter.CreateDrawingBrush(data.FillBrush))
                if (brush != null) g.FillPolygon(brush, data.Points);
            if (data.Border && data.Outline != null)
                using (var pen = AnnotationGdiConverter.CreateDrawingPen(data.Outline))
                    g.DrawPolygon(pen, data.Points);
        }
    }
}

namespace Vintasoft.Imaging.Annotation.UI.VisualTools
{
    public class AnnotationVisualTool { }
}

namespace Vintasoft.Imaging.Annotation.UI.VisualTools.UserInteraction
{
    using Vintasoft.Imaging.Annotation.UI;

    public class RectangularAnnotationBuilder : IInteractionController
    {
        public RectangularAnnotationBuilder(AnnotationView view) { View = view; }
        public AnnotationView View { get; }
    }

    public class RectangularAnnotationTransformer : RectangularObjectTransformer
    {
        public RectangularAnnotationTransformer(AnnotationView view) : base(view as IRectangularInteractiveObject) { View = view; }
        public AnnotationView View { get; }
    }
}

namespace Vintasoft.Imaging.Annotation.Utils
{
    public static class AnnotationGdiConverter
    {
        public static Pen CreateDrawingPen(AnnotationPen pen)
        {
            var result = new Pen(pen.Color, pen.Width);
            switch (pen.DashStyle)
            {
                case AnnotationPenDashStyle.Dash: result.DashStyle = DashStyle.Dash; break;
                case AnnotationPenDashStyle.Dot: result.DashStyle = DashStyle.Dot; break;
                case AnnotationPenDashStyle.DashDot: result.DashStyle = DashStyle.DashDot; break;
                case AnnotationPenDashStyle.DashDotDot: result.DashStyle = DashStyle.DashDotDot; break;
            }
            return result;
        }

        /// <summary>A GDI+ brush for a solid annotation brush; null when there is nothing to fill.</summary>
        public static Brush CreateDrawingBrush(AnnotationBrush brush)
            => brush is AnnotationSolidBrush solid && solid.Color.A > 0 ? new SolidBrush(solid.Color) : null;
    }
}
