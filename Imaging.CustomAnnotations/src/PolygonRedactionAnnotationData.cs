using System;
using System.Drawing;
using System.Security.Permissions;
using System.Runtime.Serialization;

using Vintasoft.Imaging.Annotation;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Annotation data object for polygon redaction annotation.
    /// </summary>
    [Serializable()]
    public class PolygonRedactionAnnotationData : PolygonAnnotationData, IRedactionReason
    {
        #region Properties

        /// <summary>
        /// Gets or sets the redaction reason ID.
        /// </summary>
        public Guid ReasonId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the renderable regions.
        /// </summary>
        public RectangleF[] Regions { get; set; }

        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonRedactionAnnotationData"/> class.
        /// </summary>
        public PolygonRedactionAnnotationData()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonRedactionAnnotationData"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo" /> object that contains the information that is required to serialize the new <see cref="PolygonRedactionAnnotationData" /> instance.</param>
        /// <param name="context">A <see cref="StreamingContext" /> structure that contains the source and destination of the serialized stream associated with the new <see cref="PolygonRedactionAnnotationData" /> instance.</param>
        public PolygonRedactionAnnotationData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key names must match those written in GetObjectData, or deserialization throws
            // for a missing member.
            ReasonId = (Guid)info.GetValue("ReasonId", typeof(Guid));
            // Regions may come back null if it was null when serialized; PdfTextRedactionHandler
            // passes it straight to RemoveText.
            Regions = (RectangleF[])info.GetValue("Regions", typeof(RectangleF[]));
        }

        #endregion


        #region Methods

        /// <summary>
        /// Creates a new annotation data object that is a copy of the current <see cref="PolygonRedactionAnnotationData"/> instance.
        /// Performed operation is deep copy.
        /// </summary>
        /// <returns>
        /// The new <see cref="PolygonRedactionAnnotationData"/> object that is copy of this instance.
        /// </returns>
        public override object Clone()
        {
            PolygonRedactionAnnotationData data = new PolygonRedactionAnnotationData();
            // CopyTo is expected to carry ReasonId and Regions over; if it does not, the clone
            // loses the reason and text regions.
            CopyTo(data);

            return data;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo" /> object with the data required to serialize this <see cref="PolygonRedactionAnnotationData" /> instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo" /> object that contains the information that is required to serialize the current <see cref="PolygonRedactionAnnotationData" /> instance.</param>
        /// <param name="context">A <see cref="StreamingContext" /> structure that contains the source and destination of the serialized stream associated with the current <see cref="PolygonRedactionAnnotationData" /> instance.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names are the stored format; renaming them breaks reading of previously
            // serialized annotations.
            info.AddValue("ReasonId", ReasonId);
            info.AddValue("Regions", Regions);
            base.GetObjectData(info, context);
        }
        #endregion

        /// <summary>
        /// A redaction polygon never has a border, whatever is assigned; the handlers also set
        /// Border to false before drawing.
        /// </summary>
        public override bool Border
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// These overrides add a local setter on top of the base property, so the flags can be
        /// assigned per instance.
        /// </summary>
        public override bool CanMove
        { get; set; }
        public override bool CanRotate
        { get; set; }
        public override bool CanMirror
        { get; set; }
        public override bool HorizontalMirrored
        { get; set; }
        public override bool CanResize
        { get; set; }
    }
}
