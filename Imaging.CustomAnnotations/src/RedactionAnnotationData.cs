using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

using Vintasoft.Imaging.Annotation;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Annotation data object for redaction annotation.
    /// </summary>
    [Serializable()]
    public class RedactionAnnotationData : RectangleAnnotationData, IRedactionReason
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

        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionAnnotationData"/> class.
        /// </summary>
        public RedactionAnnotationData() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionAnnotationData"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo" /> object that contains the information that is required to serialize the new <see cref="RedactionAnnotationData" /> instance.</param>
        /// <param name="context">A <see cref="StreamingContext" /> structure that contains the source and destination of the serialized stream associated with the new <see cref="RedactionAnnotationData" /> instance.</param>
        public RedactionAnnotationData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData, or deserialization throws for a
            // missing member.
            ReasonId = (Guid)info.GetValue("ReasonId", typeof(Guid));
        }
        #endregion


        #region Methods

        /// <summary>
        /// Creates a new annotation data object that is a copy of the current <see cref="RedactionAnnotationData"/> instance.
        /// Performed operation is deep copy.
        /// </summary>
        /// <returns>
        /// The new <see cref="RedactionAnnotationData"/> object that is copy of this instance.
        /// </returns>
        public override object Clone()
        {
            RedactionAnnotationData data = new RedactionAnnotationData();
            // CopyTo is expected to carry ReasonId over, so the clone keeps the same redaction
            // reason.
            CopyTo(data);

            return data;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo" /> object with the data required to serialize this <see cref="RedactionAnnotationData" /> instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo" /> object that contains the information that is required to serialize the current <see cref="RedactionAnnotationData" /> instance.</param>
        /// <param name="context">A <see cref="StreamingContext" /> structure that contains the source and destination of the serialized stream associated with the current <see cref="RedactionAnnotationData" /> instance.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This key name is the stored format; renaming it breaks reading of previously
            // serialized annotations.
            info.AddValue("ReasonId", ReasonId);
            base.GetObjectData(info, context);
        }
        #endregion

        /// <summary>
        /// A redaction rectangle never has a border; PdfAreaRedactionHandler also sets Border to
        /// false before drawing.
        /// </summary>
        public override bool Border
        {
            get
            {
                return false;
            }
        }
        public override bool CanRotate
        { get; set; }
        public override bool CanMirror
        { get; set; }
        public override bool HorizontalMirrored
        { get; set; }
    }
}
