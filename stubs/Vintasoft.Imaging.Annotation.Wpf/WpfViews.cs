// Stand-in for VintaSoft Annotation WPF UI: the WPF annotation views (which render an annotation
// through WPF's DrawingContext, in image space of device independent pixels), the conversions of
// annotation pens and brushes to WPF's, and the rectangular builder/transformer the views use.
using System;
using System.Windows;
using System.Windows.Media;
using Vintasoft.Imaging.Wpf;
using Vintasoft.Imaging.Wpf.UI.VisualTools.UserInteraction;

namespace Vintasoft.Imaging.Annotation.Wpf.UI
{
    public abstract class WpfAnnotationView : ICloneable
    {
        private IWpfInteractionController _transformer;

        protected WpfAnnotationView(AnnotationData data) { Data = data; }

        public AnnotationData Data { get; }
        public Point Location { get => WpfObjectConverter.CreateWindowsPoint(Data.Location); set => Data.Location = WpfObjectConverter.CreateDrawingPointF(value); }
        public Size Size { get => WpfObjectConverter.CreateWindowsSize(Data.Size); set => Data.Size = WpfObjectConverter.CreateDrawingSizeF(value); }
        public double Rotation { get => Data.Rotation; set => Data.Rotation = (float)value; }
        public bool Border { get => Data.Border; set => Data.Border = value; }
        public AnnotationPen Outline { get => Data.Outline; set => Data.Outline = value; }
        public AnnotationBrush FillBrush { get => Data.FillBrush; set => Data.FillBrush = value; }
        public bool HorizontalMirrored { get => Data.HorizontalMirrored; set => Data.HorizontalMirrored = value; }
        public bool VerticalMirrored { get => Data.VerticalMirrored; set => Data.VerticalMirrored = value; }

        /// <summary>How far from the figure a point still counts as on it.</summary>
        protected virtual double ContainmentCheckDistance => 3;

        public IWpfInteractionController Builder { get; set; }

        public IWpfInteractionController Transformer
        {
            get => _transformer;
            set { _transformer = value; if (value != null) SetInteractionControllerProperties(value); }
        }

        public event EventHandler StateChanged;
        protected virtual void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void SetInteractionControllerProperties(IWpfInteractionController controller) { }

        /// <summary>Content space (origin at the annotation centre) to image space.</summary>
        public virtual Matrix GetTransformFromContentToImageSpace()
        {
            var m = Matrix.Identity;
            m.Rotate(Rotation);
            m.Translate(Location.X, Location.Y);
            return m;
        }

        public virtual bool IsPointOnFigure(Point point, bool ignoreContainmentCheckDistance = false)
        {
            var box = WpfObjectConverter.CreateWindowsRect(Data.GetBoundingBox());
            if (!ignoreContainmentCheckDistance) box.Inflate(ContainmentCheckDistance, ContainmentCheckDistance);
            return box.Contains(point);
        }

        public virtual Rect GetDrawingBox(WpfDrawingSurface drawingSurface) => WpfObjectConverter.CreateWindowsRect(Data.GetBoundingBox());

        public abstract object Clone();

        /// <summary>Renders the annotation; the drawing context is in image (device independent pixel) space.</summary>
        public virtual void Render(DrawingContext drawingContext, WpfDrawingSurface drawingSurface)
        {
            drawingContext.PushTransform(new MatrixTransform(GetTransformFromContentToImageSpace()));
            try { RenderInContentSpace(drawingContext, drawingSurface); }
            finally { drawingContext.Pop(); }
        }

        protected virtual void RenderInContentSpace(DrawingContext drawingContext, WpfDrawingSurface drawingSurface)
        {
            var rect = new Rect(-Size.Width / 2, -Size.Height / 2, Size.Width, Size.Height);
            drawingContext.DrawRectangle(WpfAnnotationObjectConverter.CreateWindowsBrush(FillBrush),
                Border ? WpfAnnotationObjectConverter.CreateWindowsPen(Outline) : null, rect);
        }
    }

    public class WpfLineAnnotationView : WpfAnnotationView
    {
        public WpfLineAnnotationView(LineAnnotationData data) : base(data) { }
        public override object Clone() => new WpfLineAnnotationView((LineAnnotationData)Data.Clone());

        /// <summary>The line's points are in image space already.</summary>
        public override void Render(DrawingContext drawingContext, WpfDrawingSurface drawingSurface)
        {
            var data = (LineAnnotationData)Data;
            var pen = WpfAnnotationObjectConverter.CreateWindowsPen(data.Outline);
            if (pen != null)
                drawingContext.DrawLine(pen, WpfObjectConverter.CreateWindowsPoint(data.StartPoint), WpfObjectConverter.CreateWindowsPoint(data.EndPoint));
        }
    }

    public static class WpfAnnotationObjectConverter
    {
        private static Color Convert(System.Drawing.Color c) => Color.FromArgb(c.A, c.R, c.G, c.B);

        /// <summary>A WPF pen for an annotation pen; null when there is no pen.</summary>
        public static Pen CreateWindowsPen(AnnotationPen pen)
        {
            if (pen == null) return null;
            var result = new Pen(new SolidColorBrush(Convert(pen.Color)), pen.Width);
            switch (pen.DashStyle)
            {
                case AnnotationPenDashStyle.Dash: result.DashStyle = DashStyles.Dash; break;
                case AnnotationPenDashStyle.Dot: result.DashStyle = DashStyles.Dot; break;
                case AnnotationPenDashStyle.DashDot: result.DashStyle = DashStyles.DashDot; break;
                case AnnotationPenDashStyle.DashDotDot: result.DashStyle = DashStyles.DashDotDot; break;
            }
            return result;
        }

        /// <summary>A WPF brush for a solid annotation brush; null when there is nothing to fill.</summary>
        public static Brush CreateWindowsBrush(AnnotationBrush brush)
            => brush is AnnotationSolidBrush solid && solid.Color.A > 0 ? new SolidColorBrush(Convert(solid.Color)) : null;
    }
}

namespace Vintasoft.Imaging.Annotation.Wpf.UI.VisualTools.UserInteraction
{
    public class WpfRectangularAnnotationBuilder : IWpfInteractionController
    {
        public WpfRectangularAnnotationBuilder(WpfAnnotationView view) { View = view; }
        public WpfAnnotationView View { get; }
    }

    public class WpfRectangularAnnotationTransformer : WpfRectangularObjectTransformer
    {
        public WpfRectangularAnnotationTransformer(WpfAnnotationView view) : base(view as IWpfRectangularInteractiveObject) { View = view; }
        public WpfAnnotationView View { get; }
    }
}
