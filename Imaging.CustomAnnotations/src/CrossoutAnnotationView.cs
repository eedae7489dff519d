using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.UI;
using Vintasoft.Imaging.Annotation.UI.VisualTools;
using Vintasoft.Imaging.Annotation.UI.VisualTools.UserInteraction;
using Vintasoft.Imaging.Annotation.Utils;
using Vintasoft.Imaging.UI.VisualTools.UserInteraction;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Crossout annotation view.
    /// </summary>
    public class CrossoutAnnotationView : AnnotationView, IRectangularInteractiveObject
    {

        #region Properties

        /// <summary>
        /// This explicit interface member lets the transformer see the angle as a double; the
        /// setter narrows it to float.
        /// </summary>
        double IRectangularInteractiveObject.RotationAngle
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


        /// <summary>
        /// Gets the crossout annotation data.
        /// </summary>
        CrossoutAnnotationData CrossoutAnnData
        {
            get
            {
                // This throws InvalidCastException when the view holds data of another type,
                // because the constructor accepts any AnnotationData.
                return (CrossoutAnnotationData)Data;
            }
        }
        #endregion



        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoutAnnotationView"/> class.
        /// </summary>
        /// <param name="data">The data of crossout annotation.</param>
        public CrossoutAnnotationView(AnnotationData data)
            : base(data)
        {
            // create annotation builder
            Builder = new RectangularAnnotationBuilder(this);

            // create annotation transformer
            RectangularAnnotationTransformer transformer = new RectangularAnnotationTransformer(this);
            transformer.HideInteractionPointsWhenMoving = true;
            Transformer = transformer;
        }

        #endregion



        #region Methods

        /// <summary>
        /// Returns a value indicating whether specified point lie in look of the view.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <param name="ignoreContainmentCheckDistance">Indicates whether function must ignore the <see cref="AnnotationView.ContainmentCheckDistance"/> property value when checks if point lie on the view.</param>
        /// <returns>
        /// <b>True</b> - point lie in view look;
        /// <br/>
        /// <b>False</b> - point do not lie in view look.
        /// </returns>
        /// <remarks>
        /// The second parameter affects points that lie within
        /// the view area but do not intersect its outline.
        /// <br/>
        /// When the value of <paramref name="ignoreContainmentCheckDistance"/> is
        /// <b>false</b>, this function will work like a function PointInFigure.
        /// <br/>
        /// When the value of <paramref name="ignoreContainmentCheckDistance"/> is
        /// <b>true</b>, this function will work like a function PointOnFigure.
        /// </remarks>
        public override bool IsPointOnFigure(PointF point, bool ignoreContainmentCheckDistance = false)
        {
            return base.IsPointOnFigure(point, ignoreContainmentCheckDistance);
        }

        /// <summary>
        /// Gets a copy of the rectangle view.
        /// </summary>
        public override object Clone()
        {
            // The new view wraps a cloned data object and gets its own builder and transformer
            // from the constructor.
            return new CrossoutAnnotationView((CrossoutAnnotationData)Data.Clone());
        }

        /// <summary>
        /// Calculates the view drawing box, expressed in DIP space.
        /// </summary>
        /// <param name="drawingSurface">The drawing surface.</param>
        /// <returns>A bounding box, that vertically surrounds the view;<br/>
        /// in the case where the view is rotated relative to the drawing surface, the bounding box is enlarged accordingly.<br/>
        /// The bounding box is expressed in the DIP space.</returns>
        public override RectangleF GetDrawingBox(DrawingSurface drawingSurface)
        {
            // create transformation
            Matrix matrix = GdiConverter.Convert(GetTransformFromContentToImageSpace());

            // The pen is passed to GetBounds so the box includes the outline width; the matrix
            // maps the path from content space to image space.
            using (GraphicsPath gp = GetAsGraphicsPath())
            using (Pen pen = AnnotationGdiConverter.CreateDrawingPen(base.Outline))
                return gp.GetBounds(matrix, pen);
        }


        /// <summary>
        /// Draws annotation in the content space.
        /// </summary>
        /// <param name="g">Graphics object for annotation drawing.</param>
        /// <param name="drawingSurface">Drawing surface.</param>
        protected override void DrawInContentSpace(Graphics g, DrawingSurface drawingSurface)
        {
            using (GraphicsPath gp = GetAsGraphicsPath())
            {
                // With Border off nothing is drawn; the path is still disposed by the using block.
                if (!Border)
                    return;

                using (Pen pen = AnnotationGdiConverter.CreateDrawingPen(base.Outline))
                {
                    // for every second point
                    // draw lines between the points:
                    // (0,1), (2,3), (4,5,), ...
                    for (int i = 0; i < gp.PointCount; i += 2)
                    {
                        // Points are read in pairs in the order GetAsGraphicsPath added them, so
                        // each pair draws one half-diagonal from a corner to the center.
                        g.DrawLine(pen, gp.PathPoints[i], gp.PathPoints[i + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets properties after a view.InteractionController object is created.
        /// </summary>
        /// <param name="controller">An interaction controller.</param>
        /// <exception cref="ArgumentNullException">controller is null.</exception>
        protected override void SetInteractionControllerProperties(IInteractionController controller)
        {
            base.SetInteractionControllerProperties(controller);

            // Only a RectangularObjectTransformer receives the move, resize and rotate permissions
            // from the data; other controllers keep the base settings.
            RectangularObjectTransformer transformer = controller as RectangularObjectTransformer;
            if (transformer != null)
            {
                transformer.CanMove = Data.CanMove;
                transformer.CanResize = Data.CanResize;
                transformer.CanRotate = Data.CanRotate;
            }
        }
        #endregion




        #region IRectangularInteractiveObject Members

        /// <summary>
        /// Gets rectangle coordinates.
        /// </summary>
        /// <param name="x0">X coordinate of the first point of the rectangle diagonal.</param>
        /// <param name="y0">Y coordinate of the first point of the rectangle diagonal.</param>
        /// <param name="x1">X coordinate of the second point of the rectangle diagonal.</param>
        /// <param name="y1">Y coordinate of the second point of the rectangle diagonal.</param>
        public void GetRectangle(out double x0, out double y0, out double x1, out double y1)
        {
            // Location is the center, so the corners are Location plus or minus half of Size.
            // Mirroring swaps the coordinates so that x0 > x1 or y0 > y1 encodes it, which
            // SetRectangle reads back. For Location (50,20) and Size 100x40 the result is
            // (0,0)-(100,40), or x0=100, x1=0 when horizontally mirrored.
            PointF loc = Location;
            SizeF size = Size;

            x0 = loc.X - size.Width / 2f;
            y0 = loc.Y - size.Height / 2f;
            x1 = loc.X + size.Width / 2f;
            y1 = loc.Y + size.Height / 2f;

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
        /// Sets rectangle coordinates.
        /// </summary>
        /// <param name="x0">X coordinate of the first point of the rectangle diagonal.</param>
        /// <param name="y0">Y coordinate of the first point of the rectangle diagonal.</param>
        /// <param name="x1">X coordinate of the second point of the rectangle diagonal.</param>
        /// <param name="y1">Y coordinate of the second point of the rectangle diagonal.</param>
        public void SetRectangle(double x0, double y0, double x1, double y1)
        {
            // This is the inverse of GetRectangle: Size comes from the absolute differences,
            // Location is the midpoint, and the mirror flags come from the order of the points.
            // SetRectangle(100,0,0,40) gives Size 100x40, Location (50,20) and HorizontalMirrored
            // true.
            Size = new SizeF(
                (float)Math.Abs(x0 - x1),
                (float)Math.Abs(y0 - y1));

            Location = new PointF(
                (float)(x0 + x1) / 2f,
                (float)(y0 + y1) / 2f);

            // if flipping should be enabled
            HorizontalMirrored = x0 > x1;
            VerticalMirrored = y0 > y1;

            // if data is being initialized
            if (Data.IsInitializing)
            {
                // call the event, which indicates that annotation state has been changed
                OnStateChanged();
            }
        }
        #endregion




        /// <summary>
        /// Builds a path of separate segments from the reference point pairs; the caller owns the
        /// path and must dispose it.
        /// </summary>
        private GraphicsPath GetAsGraphicsPath()
        {
            GraphicsPath gp = new GraphicsPath();
            PointF[] pts = CrossoutAnnData.GetReferencePointsInContentSpace();
            // Stepping by two relies on the reference points coming in pairs.
            for (int i = 0; i < pts.Length; i += 2)
            {
                gp.AddLine(
                    pts[i],
                    pts[i + 1]);
            }
            return gp;
        }
    }
}
