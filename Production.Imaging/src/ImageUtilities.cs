using System;
using System.Drawing;
using System.Linq;
using Imaging.CustomAnnotations.Helpers;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.ImageProcessing;
using Vintasoft.Imaging.ImageProcessing.Color;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Utils;
using Production.Imaging.Models;

namespace Production.Imaging
{
	/// <summary>
	/// Provide methods to process images.
	/// </summary>
	public static class ImageUtilities
	{
		#region Methods

		#region public static

		/// <summary>
		/// Gets the background color of the image.
		/// </summary>
		/// <param name="image">An image to check.</param>
		/// <returns>
		/// The color of the background.
		/// </returns>
		internal static Color GetImageBackgroundColor(this VintasoftImage image)
		{
			// The background is always taken to be white; the image content is not inspected.
			return Color.White;
		}

		/// <summary>
		/// Sets the new image background color.
		/// </summary>
		/// <param name="image">The image to resize.</param>
		public static void SetNewImageBackgroundColor(this VintasoftImage image)
		{
			InvertCommand command = new InvertCommand();
			try
			{
				// Do not restore source image pixel format, after processing finish.
				command.RestoreSourcePixelFormat = false;

				// Execute command on the image.
				command.ExecuteInPlace(image);
			}
			catch (ImageProcessingException)
			{}
		}

		/// <summary>
		/// Resizes the image canvas.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="headerHeight">Height of the header.</param>
		/// <param name="footerHeight">Height of the footer.</param>
		/// <param name="leftWidth">Width of the left.</param>
		/// <param name="rightWidth">Width of the right.</param>
		/// <param name="imageWidth">Width of the image.</param>
		/// <param name="imageHeight">Height of the image.</param>
		/// <param name="backgroundColor">Color of the background.</param>
		/// <returns>
		/// A PointF padding
		/// </returns>
		internal static PointF ResizeCanvas(this VintasoftImage image, int headerHeight, int footerHeight, int leftWidth,
		                                    int rightWidth, out float imageWidth, out float imageHeight, Color backgroundColor)
		{
			var width = image.Width;
			var height = image.Height;

			// Page-media position options to move the media within the larger page 
			float headerPixels = (float)UnitOfMeasureConverter.ConvertToPixels(headerHeight, UnitOfMeasure.Points, image.Resolution.Vertical);
			float footerPixels = (float)UnitOfMeasureConverter.ConvertToPixels(footerHeight, UnitOfMeasure.Points, image.Resolution.Vertical);
			float leftPixels = (float)UnitOfMeasureConverter.ConvertToPixels(leftWidth, UnitOfMeasure.Points, image.Resolution.Horizontal);
			float rightPixels = (float)UnitOfMeasureConverter.ConvertToPixels(rightWidth, UnitOfMeasure.Points, image.Resolution.Horizontal);


			Point GetPoint()
			{

				// The content is offset by the larger margin, or by the smaller one when the right
				// or bottom margin is larger than the left or top.
				int x = (int)Math.Max(leftPixels, rightPixels);
				int y = (int)Math.Max(headerPixels, footerPixels);

				if (rightPixels > leftPixels)
				{
					x = (int)Math.Min(leftPixels, rightPixels);
				}
				if (footerPixels > headerPixels)
				{
					y = (int)Math.Min(headerPixels, footerPixels);
				}

				return new Point(x, y);
			}

			// Integer division applies, so odd margins lose half a point. For example, left 15 and
			// right 0 give an x shift of 7.
			var padding = new PointF((float)(leftWidth / 2 - rightWidth / 2), (float)(footerHeight / 2 - headerHeight / 2));
			// The pixel margins are subtracted from the original pixel size.
			var newHeight = image.Height - (int)(headerPixels + footerPixels);
			var newWidth = image.Width - (int)(leftPixels + rightPixels);
			// Resize canvas
			if (newWidth > width && newHeight > height)
			{
				// If image is larger than sum of headers/footers calculate new image size.
				image.Resize(newWidth, newHeight);
			}
			else
			{
				// On this branch the pixel margins are added to the original pixel size.
				width += (int)(leftPixels + rightPixels);
				height += (int)(headerPixels + footerPixels);
			}

			// Execute operation for resizing canvas.
			ResizeCanvasCommand resizeCanvasCommand = new ResizeCanvasCommand(width, height, GetPoint(), backgroundColor);
			resizeCanvasCommand.ExecuteInPlace(image);

			imageWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width,
				UnitOfMeasure.Pixels, image.Resolution.Horizontal);
			imageHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Height,
				UnitOfMeasure.Pixels, image.Resolution.Vertical);

			return padding;
		}

		/// <summary>
		/// Gets the color of font.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="backgroundColor">Color of the background.</param>
		/// <returns></returns>
		internal static Color PreferFontColor(this VintasoftImage image, Color backgroundColor)
		{
			return GraphicsHelpers.PreferFontColor(backgroundColor);
		}

		/// <summary>
		/// Scales annotations.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="annList">The annotations.</param>
		/// <param name="scaleX">The scale X.</param>
		/// <param name="scaleY">The scale Y.</param>
		/// <param name="pageOffset">The page offset.</param>
		public static void ScaleAnnotations(this VintasoftImage image, AnnotationDataCollection annList, float scaleX, float scaleY, PointF pageOffset)
		{
			foreach (var annotationData in annList)
			{
				image.ScaleAnnotation(annotationData, scaleX, scaleY, pageOffset);
			}
		}

		/// <summary>
		/// Scales the annotation.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="ann">The ann.</param>
		/// <param name="scaleX">The scale X.</param>
		/// <param name="scaleY">The scale Y.</param>
		/// <param name="pageOffset">The page offset.</param>
		public static void ScaleAnnotation(this VintasoftImage image, AnnotationData ann, float scaleX, float scaleY, PointF pageOffset)
		{
			// Scaling is skipped only when both scales are 0; if only one of them is 0, that axis
			// collapses to zero size.
			if (scaleX == 0 && scaleY == 0) return; // Leave as is. No scaling.
			var imageWidth = UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width, UnitOfMeasure.Pixels, image.Resolution.Horizontal);
			var imageHeight = UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Height, UnitOfMeasure.Pixels, image.Resolution.Vertical);
			ann.Size = new SizeF(ann.Size.Width * scaleX, ann.Size.Height * scaleY);
			var lineAnn = ann as LineAnnotationData;
			if (lineAnn != null)
			{
				// Each point is scaled about the image center, then shifted by the page offset. X
				// adds the offset and Y subtracts it, matching the sign used for padding.
				lineAnn.StartPoint = new PointF((float)(imageWidth / 2 + (lineAnn.StartPoint.X - imageWidth / 2) * scaleX) + pageOffset.X, (float)(imageHeight / 2 + (lineAnn.StartPoint.Y - imageHeight / 2) * scaleY) - pageOffset.Y);
				lineAnn.EndPoint = new PointF((float)(imageWidth / 2 + (lineAnn.EndPoint.X - imageWidth / 2) * scaleX) + pageOffset.X, (float)(imageHeight / 2 + (lineAnn.EndPoint.Y - imageHeight / 2) * scaleY) - pageOffset.Y);
			}
			else
			{
				ann.Location = new PointF((float)(imageWidth / 2 + (ann.Location.X - imageWidth / 2) * scaleX) + pageOffset.X, (float)(imageHeight / 2 + (ann.Location.Y - imageHeight / 2) * scaleY) - pageOffset.Y);
			}
		}

		/// <summary>
		/// Creates the PDF page.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		internal static PdfPageInfo CreatePdfPage(this VintasoftImage image)
		{
			float width = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(8.5, UnitOfMeasure.Inches, image.Resolution.Horizontal);
			// The letter height is converted using the horizontal resolution, as the width is.
			float height = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(11, UnitOfMeasure.Inches, image.Resolution.Horizontal);

			float imageWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width, UnitOfMeasure.Pixels, image.Resolution.Horizontal);
			float imageHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Height, UnitOfMeasure.Pixels, image.Resolution.Vertical);

			// If image is not vertical.
			if (imageWidth > imageHeight)
			{
				// A landscape image gets a full letter-size background; a portrait image keeps its
				// own size.
				imageWidth = width;
				imageHeight = height;
			}
			// Create image white background.
			VintasoftImage bkgImage = new VintasoftImage((int)imageWidth, (int)imageHeight, PixelFormat.Bgr24);
			// Set new image background color.
			bkgImage.SetNewImageBackgroundColor();

			double imageRotationTransform = Math.Sqrt(width * height);
			// The result is the ratio of the square roots of the two areas; it equals 1 when the
			// background matches the letter size.
			double pageShiftRotation = Math.Sqrt(imageWidth * imageHeight) / imageRotationTransform;

			// Get image width and height in points.
			float imageWidthInPoints = (float)UnitOfMeasureConverter.ConvertToPoints(image.Width, UnitOfMeasure.Pixels, image.Resolution.Horizontal);
			float imageHeightInPoints = (float)UnitOfMeasureConverter.ConvertToPoints(image.Height, UnitOfMeasure.Pixels, image.Resolution.Vertical);

			return new PdfPageInfo(bkgImage, pageShiftRotation, imageWidthInPoints, imageHeightInPoints);
		}
		#endregion


		#endregion
	}
}
