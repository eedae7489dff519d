using System.Drawing;
using Imaging.CustomAnnotations.Helpers;
using Production.Imaging.Common.Models;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Utils;

namespace Production.Imaging.HeaderFooters
{
	/// <summary>
	/// Defines the handler that adding headers and footers on images.
	/// </summary>
	internal class ImageHeaderFooterHandler : HeaderFooterHandlerBase, IHeaderFooterHandler
	{
		#region Events

		#endregion

		#region Constructors

		#endregion

		#region Methods
		#region public
		/// <summary>
		/// Executes the specified image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="resizeImage">If set to <c>true</c> the image will be resized.</param>
		/// <param name="font">The font.</param>
		/// <param name="header">The header.</param>
		/// <param name="footer">The footer.</param>
		/// <param name="leftText">The left text.</param>
		/// <param name="rightText">The right text.</param>
		/// <param name="annotationDataCollection">The annotation collection.</param>
		/// <remarks> 
		/// <br/> If the '<b>headerText</b>' is <b>Null</b> reference then the header will not be added to the image.
		/// <br/> If the '<b>footerText</b>' is <b>Null</b> reference then the footer will not be added to the image.
		/// <br/> If the '<b>leftText</b>' is <b>Null</b> reference then the text will not be placed on the left side.
		/// <br/> If the '<b>rightText</b>' is <b>Null</b> reference then the text will not be placed on the right side.
		/// </remarks>

		public void Execute(VintasoftImage image, bool resizeImage, Font font, TextLine header, TextLine footer, TextLine leftText,
			TextLine rightText, AnnotationDataCollection annotationDataCollection)
		{
			// All sizes here are in device-independent pixels, so the text layout does not depend
			// on the scan resolution.
			var imageWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width,
				UnitOfMeasure.Pixels, image.Resolution.Horizontal);
			var imageHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Height,
				UnitOfMeasure.Pixels, image.Resolution.Vertical);
			// The font point size divided by 72 gives inches, for example 12 pt becomes 1/6 inch
			// before conversion.
			var fontHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(font.SizeInPoints / 72f,
				UnitOfMeasure.Inches, image.Resolution.Vertical);

			// DoExecute sets HeaderHeight, FooterHeight, LeftWidth and RightWidth, which the scale
			// calculation below reads, so it must run first.
			var list = DoExecute(image, resizeImage, font, imageWidth, imageHeight, header, footer, leftText, rightText);

			// Scales of 0 on both axes make ScaleAnnotation leave existing annotations unchanged
			// when resizing is off.
			float horizontalScale = 0, verticalScale = 0;
			PointF pageShiftOffset = PointF.Empty;
			// Only resize image if resize image is checked.
			if (resizeImage)
			{
				// Get horizontal and vertical scale
				horizontalScale = GraphicsHelpers.GetScale((imageWidth - (LeftWidth + RightWidth)), 0, imageWidth, 0, 1);
				// The scale is the fraction of the height left for content. With a height of 792
				// and 50 taken by header and footer, the scale is 742/792, about 0.94.
				verticalScale = GraphicsHelpers.GetScale(imageHeight - (HeaderHeight + FooterHeight), 0, imageHeight, 0, 1);

				// Resize image canvas
				pageShiftOffset = image.ResizeCanvas((int)HeaderHeight, (int)FooterHeight, (int)LeftWidth, (int)RightWidth, out imageWidth, out imageHeight, ImageBackgroundColor);
			}

			ProcessImageAnnotations(image, list, annotationDataCollection, imageWidth, imageHeight, fontHeight, horizontalScale, verticalScale, pageShiftOffset);

		}
		#endregion
		#endregion
	}
}
