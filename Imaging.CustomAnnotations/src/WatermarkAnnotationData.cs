using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Utils;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Annotation data object that represents a watermark annotation in the image.
    /// </summary>
    [Serializable()]
	public class WatermarkAnnotationData : StampAnnotationData
	{
        #region Fields

        /// <summary>
        /// Text longer than this is cut to 77 characters plus "...", giving exactly 80.
        /// </summary>
        private const int MaxStringLen = 80;

        /// <summary>
        /// Shorter text is left-padded with spaces to this width, so the length used to size the
        /// font is at least 6.
        /// </summary>
        private const int MinStringLen = 6;

        /// <summary>
        /// Base font height for a letter-size page; it is scaled by the image size relative to that
        /// page.
        /// </summary>
        private const int MinFontHeightThreshold = 50;

        private readonly VintasoftImage _image;

        private string _text;

        private readonly bool _transparentFont;
        #endregion



        #region Properties

        /// <summary>
        /// Gets or sets the text associated with the annotation.
        /// </summary>
        public new string Text
        {
            get { return _text; }
            // Every assignment recomputes size, position, brush and rotation from the text, so set
            // the image first.
            set
            {
                _text = value;
                SetText(_text);
            }
        }

        #endregion



        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WatermarkAnnotationData"/> class.
        /// </summary>
        public WatermarkAnnotationData() : base()
        {
            // by default watermark must be without border
            Border = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WatermarkAnnotationData"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo" /> object that contains the information that is required to serialize the new <see cref="WatermarkAnnotationData" /> instance.</param>
        /// <param name="context">A <see cref="StreamingContext" /> structure that contains the source and destination of the serialized stream associated with the new <see cref="WatermarkAnnotationData" /> instance.</param>
        public WatermarkAnnotationData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // by default watermark must be without border
            Border = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WatermarkAnnotationData"/> class.
        /// </summary>
        /// <param name="image">Parent image.</param>
        /// <param name="text">Text for watermark.</param>
        /// <param name="transparentFont">Indicates whether watermark font is transparent.</param>
        public WatermarkAnnotationData(VintasoftImage image, string text, bool transparentFont = false)
            : this()
        {
            _transparentFont = transparentFont;
            _image = image;
            // Text must be assigned after _image and _transparentFont, because SetText reads both.
            Text = text;
        }
        #endregion



        #region Methods

        /// <summary>
        /// Creates a new annotation data object that is a copy of the current <see cref="WatermarkAnnotationData"/> instance.
        /// Performed operation is deep copy.
        /// </summary>
        /// <returns>
        /// The new <see cref="WatermarkAnnotationData"/> object that is copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // The copy uses the parameterless constructor, so it has no _image; later Text
            // assignments on it set only the raw text.
            WatermarkAnnotationData data = new WatermarkAnnotationData();
            CopyTo(data);

            return data;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo" /> object with the data required to serialize this <see cref="WatermarkAnnotationData" /> instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo" /> object that contains the information that is required to serialize the current <see cref="WatermarkAnnotationData" /> instance.</param>
        /// <param name="context">A <see cref="StreamingContext" /> structure that contains the source and destination of the serialized stream associated with the current <see cref="WatermarkAnnotationData" /> instance.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        #region PrivateMethods

        private void SetText(string str)
        {
            // if this annotation is created on server
            if (_image == null)
            {
                base.Text = str;
                return;
            }
            // A letter page (8.5 x 11 in) at the image resolution is the reference size for the
            // font scale.
            float pageWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(8.5, UnitOfMeasure.Inches, _image.Resolution.Horizontal);
            float pageHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(11, UnitOfMeasure.Inches, _image.Resolution.Vertical);

            float imgWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(_image.Width, UnitOfMeasure.Pixels, _image.Resolution.Horizontal);
            float imgHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(_image.Height, UnitOfMeasure.Pixels, _image.Resolution.Vertical);


            var referenceLen = Math.Sqrt(pageWidth * pageHeight);
            // This is the ratio of geometric-mean sizes. For example, a 1700x2200 image at 200 dpi
            // is the same size as the page, so the scale is 1 and the minimum font height is 50.
            var scaleTangent = Math.Sqrt(imgWidth * imgHeight) / referenceLen;

            if (str.Length > MaxStringLen)
            {
                str = str.Substring(0, MaxStringLen - 3) + "...";
            }
            // The format "{0,6}" right-aligns the text to at least 6 characters.
            base.Text = String.Format("{0," + MinStringLen + "}", str);
            // The font is at least the scaled threshold, or image height divided by the character
            // count, whichever is larger.
            var fontHeight = Math.Max(scaleTangent * MinFontHeightThreshold, imgHeight / base.Text.Length);

            // The width uses the image height and the height is two font heights, so the stamp is
            // centred on the image.
            base.Size = new SizeF(imgHeight, (float)fontHeight * 2);
            base.Location = new PointF(imgWidth / 2, imgHeight / 2);
            this.TextPadding = PaddingF.Empty;

            if (_transparentFont)
            {
                base.FontBrush = new AnnotationSolidBrush(Color.Black);
                base.FontTransparent = true;
                base.Font.Bold = true;
            }
            else
            {
                // Light grey at alpha 127 gives a half-transparent watermark.
                base.FontBrush = new AnnotationSolidBrush(Color.FromArgb(127, 196, 196, 196));
            }
            // This is the angle of the image diagonal. For a 1700x2200 image it is about 52.3
            // degrees, giving a rotation of 307.7 so the text runs along the diagonal.
            double angle = Math.Atan2(imgHeight, imgWidth) / Math.PI * 180;
            base.Rotation = 360 - (float)angle;
        }
        #endregion

        #region PublicAPI
        public override bool CanMove
        { get; set; }
        public override bool CanRotate
        { get; set; }
        public override bool CanMirror
        { get; set; }
        public override bool HorizontalMirrored
        { get; set; }
        public override bool CanResize
        { get { return false; } }
        #endregion
    }
}
