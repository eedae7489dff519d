using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using Production.Imaging.Common.Models;
using Production.Imaging.Models;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Utils;

namespace Production.Imaging.HeaderFooters
{
	/// <summary>
	/// Defines the base for classes that adding headers and footers on images (or on pdf pages).
	/// </summary>
	internal abstract class HeaderFooterHandlerBase
	{
		#region Constants

		/// <summary>
		/// Defines the rotation of left text.
		/// </summary>
		protected const float LeftRotation = 270;

		/// <summary>
		/// Defines the rotation of the right text.
		/// </summary>
		protected const float RightRotation = 90;

		#endregion

		#region Enums
		/// <summary>
		/// Defines the locations of the text sections.
		/// </summary>
		protected enum Location
		{
			/// <summary>
			/// A header.
			/// </summary>
			Header,

			/// <summary>
			/// A footer.
			/// </summary>
			Footer,

			/// <summary>
			/// The left side.
			/// </summary>
			Left,

			/// <summary>
			/// The right side.
			/// </summary>
			Right
		}
		#endregion

		#region Fields
		private ConcurrentDictionary<Location, SectionAnnotationInfo> _sectionList;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the color of the font.
		/// </summary>
		/// <value>
		/// The color of the font.
		/// </value>
		protected Color FontColor { get; set; }

		/// <summary>
		/// Gets or sets the height to the header.
		/// </summary>
		/// <value>
		/// The height to the header.
		/// </value>
		protected float HeaderHeight { get; set; }

		/// <summary>
		/// Gets or sets the height to the footer.
		/// </summary>
		/// <value>
		/// The height to the footer.
		/// </value>
		protected float FooterHeight { get; set; }

		/// <summary>
		/// Gets or sets the width to the left text.
		/// </summary>
		/// <value>
		/// The width to the left text.
		/// </value>
		protected float LeftWidth { get; set; }

		/// <summary>
		/// Gets or sets the width to the right text.
		/// </summary>
		/// <value>
		/// The width to the right text.
		/// </value>
		protected float RightWidth { get; set; }

		/// <summary>
		/// Gets or sets the color of the image background.
		/// </summary>
		/// <value>
		/// The color of the image background.
		/// </value>
		protected Color ImageBackgroundColor { get; set; }
		#endregion

		#region Events

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="HeaderFooterHandlerBase"/> class.
		/// </summary>
		protected HeaderFooterHandlerBase()
		{
			FontColor = Color.Black;
			_sectionList = new ConcurrentDictionary<Location, SectionAnnotationInfo>();
		}

		#endregion

		#region Methods
		#region protected
		/// <summary>
		/// Executes the specified handler.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="resizeImage">If set to <c>true</c> the image will be resized.</param>
		/// <param name="font">The font.</param>
		/// <param name="imageWidth">Width of the image.</param>
		/// <param name="imageHeight">Height of the image.</param>
		/// <param name="header">The header.</param>
		/// <param name="footer">The footer.</param>
		/// <param name="leftText">The left text.</param>
		/// <param name="rightText">The right text.</param>
		/// <remarks>If the '<b>headerText</b>' is <b>Null</b> reference then the header will not be added to the image.
		/// <br/>If the '<b>footerText</b>' is <b>Null</b> reference then the footer will not be added to the image.
		/// <br/>If the '<b>leftText</b>' is <b>Null</b> reference then the text will not be placed on the left side.
		/// <br/>If the '<b>rightText</b>' is <b>Null</b> reference then the text will not be placed on the right side.
		/// </remarks>
		protected ConcurrentDictionary<Location, SectionAnnotationInfo> DoExecute(VintasoftImage image, bool resizeImage, Font font, float imageWidth,
			float imageHeight, TextLine header, TextLine footer, TextLine leftText, TextLine rightText)
		{

			// Both colors are computed on every call, so text created below always uses the color
			// picked for this image rather than one left over from an earlier image.
			ImageBackgroundColor = ImageUtilities.GetImageBackgroundColor(image);
			FontColor = ImageUtilities.PreferFontColor(image, ImageBackgroundColor);

			// The dictionary is reused across calls and returned to the caller, so sections from a
			// previous image must be cleared before any are added for this one.
			_sectionList.Clear();
			HeaderHeight = 0;
			FooterHeight = 0;
			LeftWidth = 0;
			RightWidth = 0;

			// Header and footer must be measured before the sides, because the side text length is
			// the image height minus HeaderHeight and FooterHeight.
			if (header != null)
			{
				const float rotation = 0;
				TextAnnotationData left = CreateTextAnnotation(header.Left, font, imageWidth, image.Resolution.Vertical,
				                                               AnchorType.Left, rotation);
				TextAnnotationData center = CreateTextAnnotation(header.Center, font, imageWidth, image.Resolution.Vertical,
				                                                 AnchorType.Center, rotation);
				TextAnnotationData right = CreateTextAnnotation(header.Right, font, imageWidth, image.Resolution.Vertical,
				                                                AnchorType.Right, rotation);
				var info = new SectionAnnotationInfo(left, center, right, rotation);
				HeaderHeight = GetHeight(info);
				_sectionList.TryAdd(Location.Header, info);
			}

			if (footer != null)
			{
				const float rotation = 0;
				TextAnnotationData left = CreateTextAnnotation(footer.Left, font, imageWidth, image.Resolution.Vertical,
				                                               AnchorType.Left, rotation);
				TextAnnotationData center = CreateTextAnnotation(footer.Center, font, imageWidth, image.Resolution.Vertical,
				                                                 AnchorType.Center, rotation);
				TextAnnotationData right = CreateTextAnnotation(footer.Right, font, imageWidth, image.Resolution.Vertical,
				                                                AnchorType.Right, rotation);
				var info = new SectionAnnotationInfo(left, center, right, rotation);
				FooterHeight = GetHeight(info);
				_sectionList.TryAdd(Location.Footer, info);
			}

			if (leftText != null)
			{
				const float rotation = 0;
				// With a 792 high image, a 30 header and a 20 footer, the left text gets 742 of
				// length. If there is no header or footer in this call, its height is zero.
				var realTextSize = imageHeight - (HeaderHeight + FooterHeight);
				TextAnnotationData left = CreateTextAnnotation(leftText.Left, font, realTextSize, image.Resolution.Vertical,
				                                               AnchorType.Left, LeftRotation);
				TextAnnotationData center = CreateTextAnnotation(leftText.Center, font, realTextSize, image.Resolution.Vertical,
				                                                 AnchorType.Center, LeftRotation);
				TextAnnotationData right = CreateTextAnnotation(leftText.Right, font, realTextSize, image.Resolution.Vertical,
				                                                AnchorType.Right, LeftRotation);

				// The rotation stored in the section info is 0; only the individual annotations
				// carry LeftRotation.
				var info = new SectionAnnotationInfo(left, center, right, rotation);
				// The section's thickness is measured with GetHeight because the text is turned
				// 270 degrees, so its height becomes the horizontal width taken from the page.
				LeftWidth = GetHeight(info);
				_sectionList.TryAdd(Location.Left, info);
			}

			if (rightText != null)
			{
				const float rotation = 0;
				var realTextSize = imageHeight - (HeaderHeight + FooterHeight);
				TextAnnotationData left = CreateTextAnnotation(rightText.Left, font, realTextSize, image.Resolution.Vertical,
				                                               AnchorType.Left, RightRotation);
				TextAnnotationData center = CreateTextAnnotation(rightText.Center, font, realTextSize, image.Resolution.Vertical,
				                                                 AnchorType.Center, RightRotation);
				TextAnnotationData right = CreateTextAnnotation(rightText.Right, font, realTextSize, image.Resolution.Vertical,
				                                                AnchorType.Right, RightRotation);

				var info = new SectionAnnotationInfo(left, center, right, rotation);
				// As on the left side, the height of the rotated text is the width of the strip on
				// the right.
				RightWidth = GetHeight(info);
				_sectionList.TryAdd(Location.Right, info);
			}
			return _sectionList;
		}

		/// <summary>
		/// Processes the image annotations.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="list">The list.</param>
		/// <param name="annotationDataCollection">The annotation data collection.</param>
		/// <param name="imageWidth">Width of the image.</param>
		/// <param name="imageHeight">Height of the image.</param>
		/// <param name="fontHeight">Height of the font.</param>
		/// <param name="horizontalScale">The horizontal scale.</param>
		/// <param name="verticalScale">The vertical scale.</param>
		/// <param name="pageShiftOffset">The page shift offset.</param>
		protected void ProcessImageAnnotations(VintasoftImage image, ConcurrentDictionary<Location, SectionAnnotationInfo> list,
			AnnotationDataCollection annotationDataCollection, float imageWidth, float imageHeight, 
			float fontHeight, float horizontalScale, float verticalScale, PointF pageShiftOffset)
		{
			var annsToAdd = new List<AnnotationData>();
			foreach (KeyValuePair<Location, SectionAnnotationInfo> info in list)
			{
				// An empty result adds nothing; a section whose three texts were all blank may
				// produce no annotations.
				IReadOnlyCollection<AnnotationData> result = CalculateAnnotationPlacement(info.Value, imageWidth, imageHeight, fontHeight, info.Key);
				if (result.Count > 0)
				{
					annsToAdd.AddRange(result);
				}
			}

			// Existing annotations are scaled before the new header and footer text is appended,
			// so the new text is never shrunk with the page content.
			image.ScaleAnnotations(annotationDataCollection, horizontalScale, verticalScale, pageShiftOffset);
			annotationDataCollection.AddRange(annsToAdd.ToArray());
		}

		/// <summary>
		/// Calculates the annotation placement.
		/// </summary>
		/// <param name="sai">The sai.</param>
		/// <param name="imageWidth">Width of the image.</param>
		/// <param name="imageHeight">Height of the image.</param>
		/// <param name="fontHeight">Height of the font.</param>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">location - null</exception>
		protected IReadOnlyCollection<AnnotationData> CalculateAnnotationPlacement(SectionAnnotationInfo sai, float imageWidth, float imageHeight,
		float fontHeight, Location location)
		{
			// create the list to store calculated annotations.
			var bagForAnnotations = new ConcurrentBag<AnnotationData>();
			
			AnnotationPlacement anp = new AnnotationPlacement(sai, imageWidth, imageHeight, bagForAnnotations);									 
			switch (location)
			{
				case Location.Header:
					anp.CalculateHeader(0);
					break;
				case Location.Footer:
					anp.CalculateFooter();
					break;
				case Location.Left:
					anp.CalculateLeftSide(HeaderHeight, FooterHeight);					 
					break;
				case Location.Right:
					anp.CalculateRightSide(HeaderHeight, FooterHeight);
					break;
				default:
					// Only the four Location values are placed; any other value means the
					// dictionary held an unknown key.
					throw new ArgumentOutOfRangeException("location", location, null);
			}

			return bagForAnnotations;
		}

		/// <summary>
		/// Creates the text annotation by the specified text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="imageSize">The image size (width or height).</param>
		/// <param name="verticalResolution">The vertical resolution</param>
		/// <param name="alignment">A text alignment on the image</param>
		/// <param name="rotation">The rotation.</param>
		/// <returns>
		/// A text annotation.
		/// </returns>
		protected TextAnnotationData CreateTextAnnotation(string text, Font font, float imageSize, double verticalResolution, AnchorType alignment,
			float rotation = 0f)
		{
			// Null, empty or whitespace-only text gives null, so a section slot can be null and
			// later code must allow for that.
			if (string.IsNullOrWhiteSpace(text))
			{
				return null;
			}

			var ann = new TextAnnotationData
			{
				AutoSize = true,
				Font =
					new AnnotationFont(font.Name, font.Size, font.Bold, font.Italic, font.Strikeout,
					                   font.Underline),
				Text = text,
			};

			// Exclude the "Top padding" property from the annotation height.
			var textHeight = ann.Size.Height - ann.TextPadding.Top;
			// Size is read while AutoSize is still true, so these values are the measured text
			// size minus padding, taken before padding is set to zero below.
			var textWidth = ann.Size.Width - ann.TextPadding.Left;

			ann.CanMirror = false;
			ann.CanMove = false;
			ann.CanResize = false;
			ann.CanRotate = false;
			ann.TextAlign = alignment;
			ann.Border = false;
			ann.ShadowOffset = new PointF(0f, 0f);
			ann.FillBrush = new AnnotationSolidBrush(Color.Transparent);
			ann.FontBrush = new AnnotationSolidBrush(FontColor);
			ann.TextPadding = new PaddingF(0);
			ann.Rotation = rotation;
			// Set text size manually.
			ann.AutoSize = false;


			// To check image size.
			float height = textHeight;
			float width = textWidth;
			// A factor above 1 means the text is wider than the available length, for example 600
			// wide text in 400 gives 1.5.
			var resizeFactor = width / imageSize;

			// If width is too wide, need to recalculate height
			if (resizeFactor > 1)
			{
				width = imageSize;
				// The width is capped at the available length and the height grows to allow
				// wrapping. With a factor of 1.5, a 12 high line becomes 12 * 2.0 = 24.
				height = height * (resizeFactor + 0.5f);
			}
			// Approximate size, since text might still overflow outside of the borders.
			ann.Size = new SizeF(width, height);

			return ann;
		}

		/// <summary>
		/// Calculates the size of the text by simulation.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="font">The font.</param>
		/// <param name="image">The image.</param>
		/// <returns></returns>
		private SizeF CalculateTextSizeBySimulation(string text, Font font, VintasoftImage image)
		{
			// Any failure in measuring is swallowed and an empty size (0 by 0) is returned.
			SizeF size = new SizeF();
			try
			{
				// Build a bitmap with the same resolution as current image.
				using (var sourceImage = image.GetAsBitmap())
				{
					using (var measuringBitmap = new Bitmap(sourceImage.Width, sourceImage.Height))
					{
						using (Graphics graphics = Graphics.FromImage(measuringBitmap))
						{
							// Schedule the unit of measurement used when dealing with font.
							graphics.PageUnit = GraphicsUnit.Point;
							size = graphics.MeasureString(text, font);
						}
					}
				}
			}
			catch (Exception)
			{}
			return size;
		}

		/// <summary>
		/// Gets the height.
		/// </summary>
		/// <param name="sai">The sai.</param>
		/// <returns></returns>
		private float GetHeight(SectionAnnotationInfo sai)
		{
			// LineSize is the starting height; each slot whose height differs from it adds its
			// full height, and a null slot adds 0.
			var height = sai.LineSize;
			if (sai.Left?.Size.Height != sai.LineSize)
			{
				height += sai.Left?.Size.Height ?? 0;
			}

			if (sai.Center?.Size.Height != sai.LineSize)
			{
				height += sai.Center?.Size.Height ?? 0;
			}

			if (sai.Right?.Size.Height != sai.LineSize)
			{
				height += sai.Right?.Size.Height ?? 0;
			}
			return height;
		}
		#endregion
		#endregion
	}
}
