using System;
using System.Windows;
using System.Windows.Media;

using Vintasoft;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.Wpf.UI;
using Vintasoft.Imaging.Annotation.Wpf.UI.VisualTools.UserInteraction;
using Vintasoft.Imaging.Wpf;
using Vintasoft.Imaging.Wpf.UI.VisualTools.UserInteraction;


namespace Imaging.CustomAnnotations.Wpf
{
    /// <summary>
    /// Represents a <see cref="WpfAnnotationView"/> that view <see cref="CrossoutAnnotationData"/>.
    /// </summary>
    public sealed class WpfCrossoutAnnotationView : WpfAnnotationView, IWpfRectangularInteractiveObject
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfCrossoutAnnotationView"/> class.
        /// </summary>
        /// <param name="data">The annotation data.</param>
        public WpfCrossoutAnnotationView(AnnotationData data)
            : base(data)
        {
            // Builds the cross by dragging a rectangle and transforms it through the rectangular
            // interaction points.
            Builder = new WpfRectangularAnnotationBuilder(this);

            WpfRectangularAnnotationTransformer transformer = new WpfRectangularAnnotationTransformer(this);
            transformer.HideInteractionPointsWhenMoving = true;
            Transformer = transformer;
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Gets a value indicating whether a point can be considered near an annotation view.
        /// </summary>
        protected override double ContainmentCheckDistance
        {
            get
            {
                // A wide 16-unit hit zone, so the thin cross lines are easy to select.
                return 16;
            }
        }

        /// <summary>
        /// The rotation angle of the annotation in degrees.
        /// </summary>
        double IWpfRectangularInteractiveObject.RotationAngle
        {
            get
            {
                return Rotation;
            }
            set
            {
                Rotation = (float)value;
            }
        }

        private CrossoutAnnotationData CrossoutAnnData
        {
            get
            {
                return ((CrossoutAnnotationData)(Data));
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Determines whether point is on the annotation view.
        /// </summary>
        /// <param name="point">The point in the coordinate system of drawing surface.</param>
        /// <param name="ignoreContainmentCheckDistance">Indicates whether verification should be done exactly
        /// on the object shape, or whether this verification may consider a neighborhood of the object shape.</param>
        /// <returns>
        ///   <b>True</b> if the element is at the point; otherwise, <b>false</b>.
        /// </returns>
        public override bool IsPointOnFigure(Point point, bool ignoreContainmentCheckDistance = false)
        {
            // The ignoreContainmentCheckDistance argument is passed on to the base check.
            return base.IsPointOnFigure(point, ignoreContainmentCheckDistance);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            return new WpfCrossoutAnnotationView((CrossoutAnnotationData)Data.Clone());
        }

        /// <overloads>
        /// <summary>
        /// Returns the drawn bounding box of this UI object.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Returns the drawn bounding box of this UI object.
        /// </summary>
        /// <param name="drawingSurface">The drawing surface on which this UI object located.</param>
        /// <returns>
        /// The drawn bounding box of this UI object.
        /// </returns>
        public override Rect GetDrawingBox(WpfDrawingSurface drawingSurface)
        {
            // The geometry is in content space, so it is transformed to image space before
            // measuring. Pen width is included so thick outlines are not clipped.
            Matrix matrix = GetTransformFromContentToImageSpace();
            var geometry = GetAsGeometry();
            geometry.Transform = new MatrixTransform(matrix);
            Pen pen = WpfAnnotationObjectConverter.CreateWindowsPen(Outline);
            return geometry.GetRenderBounds(pen);
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Renders annotation to the WPF drawing context (in the annotation content coordinate system).
        /// </summary>
        /// <param name="drawingContext">The WPF drawing context.</param>
        /// <param name="drawingSurface">The drawing surface, which uses the drawing context.</param>
        protected override void RenderInContentSpace(DrawingContext drawingContext, WpfDrawingSurface drawingSurface)
        {
            // if annotation is filled or has border
            if (FillBrush != null || Border)
            {
                System.Windows.Media.Brush fillBrush = null;
                if (FillBrush != null)
                    fillBrush = WpfAnnotationObjectConverter.CreateWindowsBrush(FillBrush);

                Pen windowsPen = WpfAnnotationObjectConverter.CreateWindowsPen(Outline);

                if (fillBrush != null || windowsPen != null)
                {
                    var geometry = GetAsGeometry();
                    // draw annotation
                    drawingContext.DrawGeometry(fillBrush, windowsPen, geometry);
                }
            }
        }

        /// <summary>
        /// Sets the properties to specified <see cref="IWpfInteractionController" />.
        /// </summary>
        /// <param name="controller">The controller.</param>
        protected override void SetInteractionControllerProperties(IWpfInteractionController controller)
        {
            // call base method
            base.SetInteractionControllerProperties(controller);

            // Only rectangular transformers receive the permission flags; other controllers keep
            // the base settings.
            WpfRectangularObjectTransformer WpfTransformer = controller as WpfRectangularObjectTransformer;
            if (WpfTransformer != null)
            {
                WpfTransformer.CanMove = Data.CanMove;
                WpfTransformer.CanResize = Data.CanResize;
                WpfTransformer.CanRotate = Data.CanRotate;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Gets the rectangular area: the direction vector, major axis, and minor axis.
        /// </summary>
        /// <param name="x0">The absolute x-coordinate of the topleft point of rectangle.</param>
        /// <param name="y0">The absolute y-coordinate of the topleft point of rectangle.
        /// The y-axis goes down.</param>
        /// <param name="x1">The absolute x-coordinate of the bottom right point of rectangle.</param>
        /// <param name="y1">The absolute y-coordinate of the bottom right point of rectangle.
        /// The y-axis goes down.</param>
        public void GetRectangle(out double x0, out double y0, out double x1, out double y1)
        {
            Point location = Location;
            Size size = Size;

            x0 = location.X - size.Width / 2;
            y0 = location.Y - size.Height / 2;

            x1 = location.X + size.Width / 2;
            y1 = location.Y + size.Height / 2;

            // Mirroring is encoded by swapping the corners, which SetRectangle decodes through x0
            // > x1 and y0 > y1.
            if (Data.HorizontalMirrored)
            {
                double tmp = x0;
                x0 = x1;
                x1 = tmp;
            }
            if (Data.VerticalMirrored)
            {
                double tmp = y0;
                y0 = y1;
                y1 = tmp;
            }
        }

        /// <summary>
        /// Sets the rectangular area: the direction vector, major axis, and minor axis.
        /// </summary>
        /// <param name="x0">The absolute x-coordinate of the topleft point of rectangle.</param>
        /// <param name="y0">The absolute y-coordinate of the topleft point of rectangle.
        /// The y-axis goes down.</param>
        /// <param name="x1">The absolute x-coordinate of the bottom right point of rectangle.</param>
        /// <param name="y1">The absolute y-coordinate of the bottom right point of rectangle.
        /// The y-axis goes down.</param>
        public void SetRectangle(double x0, double y0, double x1, double y1)
        {
            // Size is always non-negative; the corner order is kept only in the mirror flags.
            Size size = new System.Windows.Size(
                Math.Abs(x0 - x1),
                Math.Abs(y0 - y1)
            );
            Size = size;

            Point location = new Point(
                (x0 + x1) / 2,
                (y0 + y1) / 2
            );
            Location = location;

            HorizontalMirrored = x0 > x1;
            VerticalMirrored = y0 > y1;


            // State change is raised only while the annotation is still being built interactively.
            if (Data.IsInitializing)
                OnStateChanged();
        }
        #endregion
        
        #region Private methods

        private Geometry GetAsGeometry()
        {

            GeometryGroup geometryGroup = new GeometryGroup();
            // Reference points are read in pairs, each pair being one line of the cross; an odd
            // count would index past the end.
            var imageSpacePoints = WpfObjectConverter.CreateWindowsPointArray(CrossoutAnnData.GetReferencePointsInContentSpace());

            for (int i = 0; i < imageSpacePoints.Length; i += 2)
            {
                var pointGeometry = new LineGeometry(imageSpacePoints[i], imageSpacePoints[i + 1]);
                geometryGroup.Children.Add(pointGeometry);
            }

            return geometryGroup;
        }
        #endregion
    }
}
