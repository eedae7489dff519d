using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;

using Imaging.CustomAnnotations.Helpers;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Crossout annotation data.
    /// </summary>
    [Serializable]
    public sealed class CrossoutAnnotationData : RectangleAnnotationData
    {

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoutAnnotationData"/> class.
        /// </summary>
        public CrossoutAnnotationData()
        {
            // The fill is always set to black here, so a new crossout starts with a black fill
            // brush.
            this.FillBrush = new AnnotationSolidBrush(Color.Black);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoutAnnotationData"/> class.
        /// </summary>
        /// <param name="info">
        /// Represents a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that stores the serialized data of this type.
        /// </param>
        /// <param name="context">The (destination) for this serialization.</param>
        public CrossoutAnnotationData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This runs after the base has read the serialized state, so any stored fill brush is
            // replaced by black on load.
            this.FillBrush = new AnnotationSolidBrush(Color.Black);
        }

        #endregion
        

        #region Methods

        #region Public

        /// <summary>
        /// Returns array of points in the content space.
        /// </summary>
        public PointF[] GetReferencePointsInContentSpace()
        {
            // The cross is four half-diagonals, each a (corner, center) pair around the origin.
            // For Size 100x40 the corners are (50,-20), (-50,-20), (50,20) and (-50,20), each
            // paired with (0,0).
            float w = Size.Width; 
            float h = Size.Height; 
            // set coordinates of lines with respect to the center of the source annotation
         
            PointF[] pts = new PointF[] 
            { 
                new PointF(w / 2, -h / 2), new PointF(0, 0),
                new PointF(-w / 2, -h / 2), new PointF(0, 0), 
                new PointF(w / 2, h / 2), new PointF(0, 0), 
                new PointF(-w / 2, h / 2), new PointF(0, 0), 
            };

            // create the transformation, which mirrors the annotation along flipped axes
            using (Matrix mirror = new Matrix())
            {
                // Both flags may be set; the two scales then combine to (-1,-1). Since the cross
                // is symmetric about both axes, mirroring only changes the order of the pairs, not
                // the lines they form.
                if (HorizontalMirrored)
                    mirror.Scale(-1, 1);
                if (VerticalMirrored)
                    mirror.Scale(1, -1);

                // transform reference points
                if (!mirror.IsIdentity)
                    mirror.TransformPoints(pts);
            }
            // The array always holds eight points in (corner, center) pairs; callers step through
            // it by two.
            return pts;
        }

        /// <summary>
        /// Returns a rectangle, surrounding object.
        /// </summary>
        /// <param name="location">Location of the view in the content space.</param>
        /// <param name="size">Size of view.</param>
        /// <param name="rotation">Object rotation, in degrees.</param>
        /// <returns>
        /// Bounding box in the image space.
        /// </returns>
        /// <remarks>
        /// The location value shows the location of the annotation's bounding box center.
        /// </remarks>
        public override RectangleF GetBoundingBox(PointF location, SizeF size, float rotation)
        {
            // The order is: rotate about the center, scale by the requested size over the current
            // Size, then move to the center location.
            PointF[] pts = GetReferencePointsInContentSpace();
            // update the result points according to the specified size, location and rotation angle
            AnnotationsMath.RotatePointsAt(pts, PointF.Empty, rotation);
            // For Size 100x40 and size 200x40 the factors are 2 and 1. A zero Size width or height
            // makes a factor infinite or NaN.
            AnnotationsMath.ScalePoints(pts, size.Width / this.Size.Width, size.Height / this.Size.Height);
            AnnotationsMath.TranslatePoints(pts, location.X, location.Y);

            // calculate the bounding box of the result points
            RectangleF boundingBox = AnnotationsMath.GetBoundingBox(pts);
            // return the bounding box
            return boundingBox;
        }

        /// <summary>
        /// Returns a copy of this annotation data as a new object.
        /// </summary>
        public override object Clone()
        {
            CrossoutAnnotationData res = new CrossoutAnnotationData();
            CopyTo(res);
            return res;
        }

        /// <summary>
        /// Returns points of annotation in the PDF space.
        /// </summary>
        /// <param name="image">The image, for which the points must be calculated.</param>
        /// <returns>
        /// An array of points.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="image"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException">Image is not an imported PDF page.</exception>
        public PointF[] GetPdfPoints(VintasoftImage image)
        {
            // get reference points of the annotation in content space
            PointF[] pts = GetReferencePointsInContentSpace();
            // Rotate about the center, then move to Location, which is the center in content
            // space; no scaling is needed because the points are already built from Size.
            AnnotationsMath.RotatePointsAt(pts, PointF.Empty, this.Rotation);
            AnnotationsMath.TranslatePoints(pts, this.Location.X, this.Location.Y);

            // get transformation matrix
            PointFTransform transform = VintasoftHelper.GetTransformFromDipSpaceToPdfPageSpace(image);

            // transform points to the PDF space
            transform.TransformPoints(pts);
            return pts;
        }
        #endregion

        #endregion

    }

}
