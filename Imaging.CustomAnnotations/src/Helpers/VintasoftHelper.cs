using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.Pdf;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.ImageProcessing;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Utils;

namespace Imaging.CustomAnnotations.Helpers
{
    /// <summary>
    /// Coordinate, font and drawing helpers for annotations on images and PDF pages.
    /// </summary>
    public static class VintasoftHelper
    {
        /// <summary>
        /// Gets the transformation from DIP space to PDF page space.
        /// </summary>
        /// <param name="image">The PDF page image.</param>
        public static PointFTransform GetTransformFromDipSpaceToPdfPageSpace(this VintasoftImage image)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);
            Resolution imageResolution = image.Resolution;

            // get page rotation transformation in DIP space
            AffineMatrix pageRotationTransform = AffineMatrix.CreateScaling(
                image.Resolution.Horizontal / 96.0,
                image.Resolution.Vertical / 96.0);

            // get transformation from image space to PDF page space
            AffineMatrix imageToPdfPageTransform = page.GetTransformFromImageSpaceToPageSpace(imageResolution);

            // DIP is 96 per inch, so DIP is first scaled to image pixels at the image resolution
            // and then mapped into page space. At 300 dpi the scale is 3.125.
            return PointFAffineTransform.FromMatrix(pageRotationTransform * imageToPdfPageTransform);
        }

        /// <summary>
        /// Same transform as the point version, applied to a rectangle.
        /// </summary>
        public static RectangleF GetTransformFromDipSpaceToPdfPageSpace(this VintasoftImage image, RectangleF rect)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);
            Resolution imageResolution = image.Resolution;

            // get page rotation transformation in DIP space
            AffineMatrix pageRotationTransform = AffineMatrix.CreateScaling(
                image.Resolution.Horizontal / 96.0,
                image.Resolution.Vertical / 96.0);

            // get transformation from image space to PDF page space
            AffineMatrix imageToPdfPageTransform = page.GetTransformFromImageSpaceToPageSpace(imageResolution);

            var totalTransform = (pageRotationTransform * imageToPdfPageTransform);

            return GraphicsUtils.TransformRect(rect, totalTransform);
        }

        /// <summary>
        /// Gets the transformation from PDF page space to DIP space.
        /// </summary>
        /// <param name="image">The PDF page image.</param>
        public static PointFTransform GetTransformFromPdfPageSpaceToDipSpace(this VintasoftImage image)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);
            Resolution imageResolution = image.Resolution;

            // get page rotation transformation in DIP space
            AffineMatrix pageToImageTransform = page.GetTransformFromPageSpaceToImageSpace(imageResolution);
            // This inverts the forward transform: page to image pixels, then pixels back to 96-dpi
            // DIP.
            pageToImageTransform.Scale(96.0 / imageResolution.Horizontal, 96.0 / imageResolution.Vertical);

            return PointFAffineTransform.FromMatrix(pageToImageTransform);
        }

        public static RectangleF ConvertFromPdfPageSpaceToDipSpace(this VintasoftImage image, RectangleF rect)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);
            Resolution imageResolution = image.Resolution;

            AffineMatrix pageToImageTransform = page.GetTransformFromPageSpaceToImageSpace(imageResolution);
            pageToImageTransform.Scale(96.0 / imageResolution.Horizontal, 96.0 / imageResolution.Vertical);

            return GraphicsUtils.TransformRect(rect, pageToImageTransform);
        }

        /// <summary>
        /// Converts the logical font size to the logical font size in device independent pixels.
        /// </summary>
        /// <param name="fontSize">The font size.</param>
        /// <param name="fontSizeUnitOfMeasure">The font size unit of measure.</param>
        /// <returns>
        /// The logical font size in device independent pixels.
        /// </returns>        
        public static float ConvertToDeviceIndependentPixels(float fontSize, AnnotationFontUnit fontSizeUnitOfMeasure)
        {
            switch (fontSizeUnitOfMeasure)
            {
                case AnnotationFontUnit.Display:
                    // Display units depend on the current screen resolution, so the result can
                    // differ from machine to machine.
                    return fontSize * 96.0f / ImagingEnvironment.ScreenResolution.Horizontal;

                case AnnotationFontUnit.Document:
                    //  the default size of the document is 300 dpi
                    return fontSize * 96.0f / 300;

                case AnnotationFontUnit.Inch:
                    return fontSize * 96.0f;

                case AnnotationFontUnit.Millimeter:
                    return fontSize * 96.0f / 25.4f;

                case AnnotationFontUnit.Point:
                    // 72 points per inch, so 12 pt becomes 16 DIP.
                    return fontSize * 96.0f / 72.0f;

                case AnnotationFontUnit.DeviceIndependentPixel:
                    return fontSize;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Converts the value of the image pixels for the image into a logical font size.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="textLength">Length of the text.</param>
        /// <returns>
        /// The logical font size in device independent pixels.
        /// </returns>
        public static int ResolutionToFontSize(this VintasoftImage image, int textLength)
        {
            // Uses the image width in DIP and ignores its height.
            float width = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Horizontal);

            //  The logical font size in device independent pixels.
            return (int)(width / 72f) * textLength / 2;
        }

        /// <summary>
        /// Gets the PDF standard pen.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="annPen">The pen.</param>        
        /// <returns>
        /// The PDF standard pen.
        /// </returns>
        public static PdfPen ConvertToPdfPen(this VintasoftImage image, AnnotationPen annPen)
        {
            // The pen width goes from image pixels to PDF points at the horizontal resolution. For
            // example, 3 px at 300 dpi is 0.72 pt.
            PdfPen pdfPen = new PdfPen(annPen.Color, (float)UnitOfMeasureConverter.ConvertToPoints(annPen.Width, UnitOfMeasure.Pixels, image.Resolution.Horizontal));            

            switch (annPen.DashStyle)
            {
                case AnnotationPenDashStyle.Dash:
                    pdfPen.DashPattern = new float[] { 22.0f, 8.0f };
                    break;
                case AnnotationPenDashStyle.Dot:
                    pdfPen.DashPattern = new float[] { 7.0f, 7.0f, 7.0f };
                    break;
                case AnnotationPenDashStyle.DashDot:
                    pdfPen.DashPattern = new float[] { 22.0f, 8.0f, 8.0f, 8.0f };
                    break;
                case AnnotationPenDashStyle.Solid:
                // These styles draw solid lines in the PDF.
                case AnnotationPenDashStyle.DashDotDot:
                case AnnotationPenDashStyle.Custom:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return pdfPen;
        }

        /// <summary>
        /// Draws the annotations over the PDF page natively.
        /// </summary>
        /// <param name="page">The PDF page.</param>
        /// <param name="annotations">The annotations.</param>
        public static void DrawPdfAnnotations(this PdfPage page, PdfAnnotation[] annotations)
        {
            using (PdfGraphics graphics = page.GetGraphics())
            {
                foreach (PdfAnnotation annotation in annotations)
                    graphics.DrawAnnotation(annotation);
            }
        }

        /// <summary>
        /// Draws the annotations over the PDF image natively.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="annotations">The annotations.</param>
        public static bool DrawPdfAnnotations(this VintasoftImage image, AnnotationDataCollection annotations)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);

            // Returns false when the image has no PDF page or when none of its annotations were
            // converted.
            if (page == null) return false;

            PdfAnnotation[] vintasoftAnnotations = image.ConvertToPdfAnnotations(annotations, page);

            if (vintasoftAnnotations == null)
                return false;

            DrawPdfAnnotations(page, vintasoftAnnotations);
            return true;
        }

        /// <summary>
        /// Draws the PDF annotation over the PDF image natively
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="annotation">The annotation.</param>
        public static void DrawPdfAnnotation(this VintasoftImage image, PdfAnnotation annotation)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);

            using (PdfGraphics graphics = page.GetGraphics())
            graphics.DrawAnnotation(annotation);
        }

        /// <summary>
        /// Converts Vintasoft Annotation into a Pdf annotation.
        /// </summary>
        /// <param name="image">The PDF page image.</param>
        /// <param name="annotation">Vintasoft annotation.</param>
        /// <param name="page">The PDF page.</param>
        public static PdfAnnotation ConvertPdfAnnotation(this VintasoftImage image, AnnotationData annotation, PdfPage page)
        {
            using (AnnotationDataCollection annotationCollection = new AnnotationDataCollection())
            {
                annotationCollection.Add(annotation);

                // Null when the image is not a PDF page or nothing was converted. Otherwise only
                // the first converted annotation is returned.
                return image.ConvertToPdfAnnotations(annotationCollection, page)?.First();
            }
        }

        /// <summary>
        /// Converts Vintasoft AnnotationData collection into PDF annotations.
        /// </summary>
        /// <param name="image">The PDF page image.</param>
        /// <param name="annotationCollection">The annotations to convert.</param>
        /// <param name="page">The PDF page.</param>
        /// <returns>Combined PDF annotations that associated with PDF page.</returns>
        public static PdfAnnotation[] ConvertToPdfAnnotations(this VintasoftImage image, AnnotationDataCollection annotationCollection, PdfPage page)
        {
            // Only images decoded from a PDF can be converted.
            if (!(image.SourceInfo.Decoder is PdfDecoder))
                return null;

            using (var vnAnnotationCollection = new AnnotationDataCollection())
            {
                foreach (AnnotationData annotation in annotationCollection)
                {
                    CrossoutAnnotationData crossoutAnnotation = annotation as CrossoutAnnotationData;

                    if (crossoutAnnotation != null)
                    {
                        // Crossout marks are drawn straight onto the page as separate line
                        // segments, taken in pairs of points, and they are left out of the
                        // returned array. An odd point count would index past the end of the
                        // array.
                        using (PdfPen pdfPen = image.ConvertToPdfPen(annotation.Outline))
                        {
                            PointF[] points = crossoutAnnotation.GetPdfPoints(image);
                            for (int n = 0; n < points.Length; n += 2)
                            {
                                using (PdfGraphics graphics = page.GetGraphics())
                                {
                                    graphics.DrawLine(pdfPen, points[n], points[n + 1]);
                                }
                            }
                            continue;
                        }
                    }
                    vnAnnotationCollection.Add(annotation);
                }

                // Null, not an empty array, when every annotation was a crossout or the input was
                // empty.
                return vnAnnotationCollection.Count > 0
                    ? AnnotationConverter.ConvertToPdfAnnotations(vnAnnotationCollection, image.Resolution, page)
                    : null;
            }
        }

        /// <summary>
        /// Sets up ann as a centred label and returns the text and region that fit. It starts at
        /// the largest scaled font size and steps down until the whole text fits. If the text never
        /// fits, the longest fitted text is cut and ends with tooLongText.
        /// </summary>
        public static RectangleF CalculateTextSize(this TextAnnotationData ann, VintasoftImage image, string text, int minFontSize, int maxFontSize, AnnotationData source, string tooLongText,
            Color fontColor, Color brushColor, MergeOverlappingRect.IBestFitter filter = null)
        {
            // Both bounds are scaled to the image size, and ScaleFont never returns less than 8.
            var minFont = (int)image.ScaleFont(minFontSize);
            var maxFont = (int)image.ScaleFont(maxFontSize);

            ann.TextPadding = new PaddingF(0f, 0f, 0f, 0f);
            ann.AutoSize = true;
            ann.TextAlign = AnchorType.Center;
            ann.Font = new AnnotationFont("Arial", maxFont);
            ann.FontBrush = new AnnotationSolidBrush(fontColor);
            ann.FillBrush = new AnnotationSolidBrush(brushColor);
            ann.ShadowOffset = PointF.Empty;

            // Blank text gives an empty label over the source area and an empty rectangle.
            if (string.IsNullOrWhiteSpace(text))
            {
                ann.AutoSize = false;
                if (source != null)
                {
                    ann.Size = source.Size;
                    ann.Location = source.Location;
                }
                return RectangleF.Empty;
            }

            var fittedTextBySize = new Dictionary<int, string>();

            //Old code does not search the size of the result text, uses the original text (size 8 font)
            if (source == null && filter == null)
            {
                ann.Text = text;
                ann.AutoSize = false;
                return ann.GetBoundingBox();
            }

            //New code - it reduces the font size until the result text fits the source region
            var result = RectangleF.Empty;
            // Each font size adds one entry to fittedTextBySize. This stops at the first size where the full
            // text fits.
            for (var fontSize = maxFont; fontSize >= minFont; fontSize--)
            {
                ann.Font.Size = fontSize;
                result = BinaryCalcSearch(text, ann, source, filter, fittedTextBySize,
                    fontSize, out var buffer);
                if (fittedTextBySize.Any(d => d.Value.Length == text.Length))
                    break;
            }

            // The longest fitted text wins, whatever font size it was found at.
            var longestFit = fittedTextBySize.OrderByDescending(o => o.Value.Length).First().Value;
            var label = new StringBuilder(longestFit);

            if (longestFit.Length < text.Length)
            {
                // Replaces the trailing characters with the ellipsis, so the length stays the
                // same. For example, "Confidential" cut to 8 characters becomes "Confi...".
                if (label.Length - tooLongText.Length > 0)
                    label.Remove(label.Length - tooLongText.Length, tooLongText.Length);
                else
                    label.Clear();

                label.Append(tooLongText);
                ann.TextAlign = AnchorType.Left;
                if (filter != null)
                {
                    // Keeps removing characters until the filter finds room or the text is empty.
                    do
                    {
                        ann.Text = label.ToString();
                        result = BinaryCalcForReason(label, source, ann, filter);
                    } while (result.IsEmpty && label.Length > 0);
                }
            }
            ann.Text = label.ToString();

            // Text that has shrunk to nothing but ellipsis characters is centred again.
            if (ann.Text.All(a => a == tooLongText.FirstOrDefault()))
                ann.TextAlign = AnchorType.Center;

            ann.AutoSize = false;
            if (source != null)
            {
                ann.Size = source.Size;
                ann.Location = source.Location;
            }
            return result;

        }

        /// <summary>
        /// try to delete a character, and recheck
        /// </summary>
        /// <param name="buffer">The text being fitted.</param>
        /// <param name="source">The source annotation.</param>
        /// <param name="ann">The text annotation.</param>
        /// <param name="filter">The region fitter.</param>
        /// <returns>The found region, or an empty rectangle.</returns>
        private static RectangleF BinaryCalcForReason(StringBuilder buffer, AnnotationData source, TextAnnotationData ann, MergeOverlappingRect.IBestFitter filter)
        {
            // When nothing is found, one character is removed and the search repeats.
            RectangleF resultRect = filter.Find(ann.Size.Width, ann.Font.Size);
            if (resultRect.IsEmpty)
            {
                buffer.Remove(buffer.Length - 1, 1);
            }

            return resultRect;
        }

        /// <summary>
        /// Shortens the text until it fits at the given font size and stores the result.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="ann">The text annotation.</param>
        /// <param name="source">The source.</param>
        /// <param name="filter">The region fitter.</param>
        /// <param name="fittedTextBySize">The fitted text per font size.</param>
        /// <param name="fontSize">The font size.</param>
        /// <param name="buffer">The fitted text.</param>
        /// <returns>The found region, or an empty rectangle.</returns>
        private static RectangleF BinaryCalcSearch(string text, TextAnnotationData ann, AnnotationData source, MergeOverlappingRect.IBestFitter filter, Dictionary<int, string> fittedTextBySize,
            int fontSize, out StringBuilder buffer)
        {
            buffer = new StringBuilder(text);
            var result = RectangleF.Empty;
            // Each pass removes one trailing character until the text fits or the buffer is empty.
            // The loop ends on empty, with an empty rectangle.
            while (buffer.Length > 0)
            {
                ann.Text = buffer.ToString();
                if (source != null)
                {
                    // When a source is given, it takes priority over the filter.
                    result = BinaryCalcForDocument(buffer, ann, source);
                }
                else if (filter != null)
                {
                    result = BinaryCalcForReason(buffer, source, ann, filter);
                }

                if (!result.IsEmpty)
                {
                    break;
                }
            }
            // Adding a second entry for the same font size would throw, so each size must be
            // searched only once per dictionary.
            fittedTextBySize.Add(fontSize, buffer.ToString());

            return result;
        }

        /// <summary>
        /// Tries to delete a character and perform searching length for new text
        /// </summary>
        /// <param name="buffer">The text being fitted.</param>
        /// <param name="ann">The text annotation.</param>
        /// <param name="source">The source annotation.</param>
        private static RectangleF BinaryCalcForDocument(StringBuilder buffer, TextAnnotationData ann, AnnotationData source)
        {
            RectangleF result = RectangleF.Empty;

            // Relies on AutoSize having resized ann to the current text, so width is compared
            // directly.
            if (ann.Size.Width > source.Size.Width)
            {
                buffer.Remove(buffer.Length - 1, 1);
            }
            else
            {
               result = ann.GetBoundingBox();
            }

            return result;
        }

        /// <summary>
        /// US Letter (8.5 × 11 inches) in DIP. Both sides use the horizontal resolution.
        /// </summary>
        public static SizeF GetMinimumImageSize(this VintasoftImage image)
        {
            var widthInInch = 8.5;
            var heightInInch = 11;
            //Convert to a resolution specific to this imageItem
            float width = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(widthInInch, UnitOfMeasure.Inches, image.Resolution.Horizontal);
            float height = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(heightInInch, UnitOfMeasure.Inches, image.Resolution.Horizontal);
            return new SizeF(width, height);
        }

        internal static float ScaleFont(this VintasoftImage image, float fontSize)
        {
            SizeF defaultSize = GetMinimumImageSize(image);

            float width = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Horizontal);
            float height = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Height, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Vertical);

            double unitScalingFactor = Math.Sqrt(defaultSize.Width * defaultSize.Height);
            // Scales by the ratio of the image's diagonal-like size to Letter,
            // sqrt(w·h)/sqrt(W·H), with a floor of 8. For example, an image four times the area of
            // Letter doubles the font size.
            float scaledFontSize = (float)Math.Max( Math.Sqrt(width * height) / unitScalingFactor * fontSize, 8);
            return scaledFontSize;
        }

        /// <summary>
        /// Same scaling as the float overload, but it returns a new Font. The caller owns and
        /// disposes it.
        /// </summary>
        public static Font ScaleFont(this VintasoftImage image, Font font)
        {
            var widthInInch = 8.5;
            var heightInInch = 11;
            //Convert to a resolution specific to this imageItem
            float defaultDocumentDipWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(widthInInch, UnitOfMeasure.Inches, image.Resolution.Horizontal);
            float defaultDocumentDipHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(heightInInch, UnitOfMeasure.Inches, image.Resolution.Horizontal);
            float imageDipWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Width, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Horizontal);
            float imageDipHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(image.Height, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Vertical);
            double unitScalingFactor = Math.Sqrt(defaultDocumentDipWidth * defaultDocumentDipHeight);
            float scaledFontSize = (float)Math.Max(Math.Sqrt(imageDipWidth * imageDipHeight) / unitScalingFactor * font.Size, 8);
            var result = new Font(font.FontFamily, scaledFontSize);
            return result;
        }

        /// <summary>
        /// Converts a raster image to 8-bit gray (ProducerBase's gray production of a page that is
        /// not drawn through PDF colour blending).
        /// </summary>
        public static void ConvertToGray(this VintasoftImage image)
        {
            new ChangePixelFormatToGrayscaleCommand(PixelFormat.Gray8).ExecuteInPlace(image);
        }

        /// <summary>
        /// Converts the white background colors related to the annotations of the image into gray colors
        /// to exclude the issue of the disappearance of the white background annotations on the white background of the image.
        /// https://helpcenter.vintasoft.com/bugtracking/issue-9677
        /// </summary>
        /// <param name="image">The Vintasoft image.</param>
        public static void ConvertToGrayUseColorBlending(this VintasoftImage image)
        {
            PdfPage page = PdfDocumentController.GetPageAssociatedWithImage(image);
            if (page == null)
            {
                return;
            }

            // use the Color Blending approach

            RectangleF mediaBox;

            // remove of annotations
            if (page.Annotations != null)
            {
                // Annotations that have appearances are flattened below the page content and
                // removed, so the blend pass below also affects them.
                using (PdfGraphics pdfGraphics = PdfGraphics.FromPage(page, PdfGraphicsCreationMode.AppendBelow))
                {
                    // draw visible annotations
                    foreach (PdfAnnotation pdfAnnotation in page.Annotations.ToArray())
                    {
                        // Annotations without an appearance stream are left on the page.
                        if (pdfAnnotation.Appearances != null)
                        {
                            pdfGraphics.DrawAnnotation(pdfAnnotation);
                            page.Annotations.Remove(pdfAnnotation);
                        }
                    }
                }
            }

            // get the media box
            mediaBox = page.MediaBox;

            // fill the whole page by white color
            using (PdfGraphics pdfGraphics = PdfGraphics.FromPage(page, PdfGraphicsCreationMode.AppendBelow))
            {
                PdfBrush pdfBrushGray = new PdfBrush(Color.White);
                pdfGraphics.FillRectangle(pdfBrushGray, mediaBox);
            }

            // redraw the content of the page again by the White color with the Color Blending graphics state mode, 
            // this action converts all white colors of content (and Annotations) to gray colors,
            // but preserves other colors
            using (PdfGraphics pdfGraphics = PdfGraphics.FromPage(page, PdfGraphicsCreationMode.Append))
            {
                // Adds a white fill in Color blend mode over the content; the comment above
                // gives its aim.
                PdfBrush pdfBrushWhite = new PdfBrush(Color.White, GraphicsStateBlendMode.Color);
                pdfGraphics.FillRectangle(pdfBrushWhite, mediaBox);
            }
        }
    }
}
