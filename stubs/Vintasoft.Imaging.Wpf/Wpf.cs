// Stand-in for VintaSoft Imaging WPF: the drawing surface of the WPF viewer and the conversions
// between the SDK's System.Drawing geometry and WPF's (device independent pixels on both sides).
using System.Drawing;
using System.Linq;

namespace Vintasoft.Imaging.Wpf
{
    /// <summary>The surface of the WPF viewer on which annotations and visual tools are drawn.</summary>
    public class WpfDrawingSurface { }

    public static class WpfObjectConverter
    {
        public static System.Windows.Point CreateWindowsPoint(PointF point) => new System.Windows.Point(point.X, point.Y);
        public static PointF CreateDrawingPointF(System.Windows.Point point) => new PointF((float)point.X, (float)point.Y);
        public static System.Windows.Size CreateWindowsSize(SizeF size) => new System.Windows.Size(size.Width, size.Height);
        public static SizeF CreateDrawingSizeF(System.Windows.Size size) => new SizeF((float)size.Width, (float)size.Height);
        public static System.Windows.Rect CreateWindowsRect(RectangleF rect) => new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height);

        public static System.Windows.Point[] CreateWindowsPointArray(PointF[] points) => points.Select(CreateWindowsPoint).ToArray();
    }
}

namespace Vintasoft.Imaging.Wpf.UI.VisualTools.UserInteraction
{
    public interface IWpfInteractionController { }

    public interface IWpfRectangularInteractiveObject
    {
        double RotationAngle { get; set; }
        void GetRectangle(out double x0, out double y0, out double x1, out double y1);
        void SetRectangle(double x0, double y0, double x1, double y1);
    }

    public class WpfRectangularObjectTransformer : IWpfInteractionController
    {
        public WpfRectangularObjectTransformer(IWpfRectangularInteractiveObject obj) { InteractiveObject = obj; }
        public IWpfRectangularInteractiveObject InteractiveObject { get; }
        public bool CanMove { get; set; } = true;
        public bool CanResize { get; set; } = true;
        public bool CanRotate { get; set; } = true;
        public bool HideInteractionPointsWhenMoving { get; set; }
    }
}
