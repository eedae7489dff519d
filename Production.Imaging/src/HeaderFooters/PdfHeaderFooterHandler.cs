using System.Drawing;
using System.Drawing.Imaging;
using Imaging.CustomAnnotations.Helpers;
using Production.Imaging.Helpers;
using Production.Imaging.Models;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Utils;

namespace Production.Imaging.HeaderFooters
{
    /// <summary>
    /// Adds header, footer and side text to a page that comes from a PDF, and can shrink the page
    /// content first so that text has room.
    /// </summary>
    internal class PdfHeaderFooterHandler : HeaderFooterHandlerBase, IHeaderFooterHandler
    {
        public void Execute(VintasoftImage image, bool resizeImage, Font font, Common.Models.TextLine header,
            Common.Models.TextLine footer, Common.Models.TextLine leftText, Common.Models.TextLine rightText,
            AnnotationDataCollection annotationDataCollection)
        {
            var page = PdfDocumentController.GetPageAssociatedWithImage(image);
            // The font size in points becomes inches (72 points to the inch) and then
            // device-independent pixels at the image's vertical resolution, e.g. 12 pt gives 1/6
            // inch.
            var fontHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(font.SizeInPoints / 72f, Vintasoft.Imaging.UnitOfMeasure.Inches, image.Resolution.Vertical);

            float pageWidth = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(page.Size.Width, Vintasoft.Imaging.UnitOfMeasure.Points, page.DefaultResolution.Horizontal);
            float pageHeight = (float)UnitOfMeasureConverter.ConvertToDeviceIndependentPixels(page.Size.Height, Vintasoft.Imaging.UnitOfMeasure.Points, page.DefaultResolution.Vertical);
            // Annotation positions are worked out on the unscaled page size, so this must run
            // before Resize changes the page content.
            var annotationInfos = DoExecute(image, resizeImage, font, pageWidth, pageHeight, header, footer, leftText, rightText);

            float horizontalScale = 0, verticalScale = 0;
            PointF padding = PointF.Empty;
            // When not resizing, both scales stay 0 and the padding stays empty, and
            // ProcessImageAnnotations receives those values.
            if (resizeImage)
            {
                padding = Resize(image, page, out horizontalScale, out verticalScale);                
                // The page content is changed in the PDF, so the image is reloaded to show the
                // shrunk content.
                image.Reload(true);
            }

            ProcessImageAnnotations(image, annotationInfos, annotationDataCollection, pageWidth, pageHeight, fontHeight, horizontalScale, verticalScale, padding);
        }

        private PointF Resize(VintasoftImage image, PdfPage page, out float horizontalScale, out float verticalScale)
        {                      
            float headerHeigth = (float)UnitOfMeasureConverter.ConvertToPoints(HeaderHeight, UnitOfMeasure.DeviceIndependentPixels, page.DefaultResolution.Vertical);
            float footerHeigth = (float)UnitOfMeasureConverter.ConvertToPoints(FooterHeight, UnitOfMeasure.DeviceIndependentPixels, page.DefaultResolution.Vertical);
            float leftWidth = (float)UnitOfMeasureConverter.ConvertToPoints(LeftWidth, UnitOfMeasure.DeviceIndependentPixels, page.DefaultResolution.Horizontal);
            float rightWidth = (float)UnitOfMeasureConverter.ConvertToPoints(RightWidth, UnitOfMeasure.DeviceIndependentPixels, page.DefaultResolution.Horizontal);

            PointF delta;
            // At 90 or 270 degrees of rotation the page's width and height swap as seen on screen, so
            // header and footer reduce the horizontal scale and the side widths reduce the
            // vertical scale.
            if (page.Rotate % 180 != 0)
            {                
                horizontalScale = global::Imaging.CustomAnnotations.Helpers.GraphicsHelpers.GetScale(page.Size.Height - (headerHeigth + footerHeigth), 0, page.Size.Height, 0, 1);
                verticalScale = global::Imaging.CustomAnnotations.Helpers.GraphicsHelpers.GetScale(page.Size.Width - (leftWidth + rightWidth), 0, page.Size.Width, 0, 1);

                // The shift is half the difference between the opposite margins, e.g. footer 20
                // and header 40 give -10, which moves the content away from the larger margin.
                delta = new PointF(footerHeigth / 2 - headerHeigth / 2, leftWidth / 2 - rightWidth / 2);                
            }
            else
            {                
                horizontalScale = global::Imaging.CustomAnnotations.Helpers.GraphicsHelpers.GetScale(page.Size.Width - (leftWidth + rightWidth), 0, page.Size.Width, 0, 1);
                verticalScale = global::Imaging.CustomAnnotations.Helpers.GraphicsHelpers.GetScale(page.Size.Height - (headerHeigth + footerHeigth), 0, page.Size.Height, 0, 1);

                delta = new PointF(leftWidth / 2 - rightWidth / 2, footerHeigth / 2 - headerHeigth / 2);                
            }

            float padX = (float)UnitOfMeasureConverter.ConvertToPoints(delta.X, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Horizontal);
            // Both components use the horizontal resolution.
            float padY = (float)UnitOfMeasureConverter.ConvertToPoints(delta.Y, UnitOfMeasure.DeviceIndependentPixels, image.Resolution.Horizontal);
            PointF padding = new PointF(padX, padY);
            // ScalePage changes MediaBox to the scaled rectangle, so the original box is kept and
            // put back, which leaves the page size unchanged with the content drawn smaller inside
            // it.
            var origMediabox = page.MediaBox;
            ScalePage(page, horizontalScale, verticalScale, padding);
            page.MediaBox = origMediabox;
            // This returns the unconverted delta, not the converted padding that was passed to
            // ScalePage.
            return delta;
        }

        /// <summary>
        /// Scales (size and flip) the PDF page content (not a the same time the rest of the page).
        /// </summary>
        /// <param name="page">The PDF page to be scaled. Not null.</param>
        /// <param name="scaleX">One of 0.1, 1.0, 2.0 (or other values).</param>
        /// <param name="scaleY">One of 0.1, 1.0, 2.0 (or other values).</param>
        /// <param name="offset">additional offset</param>
        public static void ScalePage(PdfPage page, double scaleX, double scaleY, PointF offset)
        {
            // save initial rotation
            int rotation = page.Rotate;
            // These values are assigned inside the try and read after the finally when the
            // annotations are moved.
            float centerX, centerY;
            try
            {
                // set rotation to zero
                page.Rotate = 0;

                // save initial page contents to a form using current page size
                PdfFormXObjectResource form = new PdfFormXObjectResource(page.Document, page);

                // calculate scaled page rect
                RectangleF pageRect = page.MediaBox;
                // The width and height are scaled about the MediaBox origin, and the next steps
                // move the rectangle back to the centre, e.g. a 600 wide box at scale 0.9 gives
                // 540 and a shift of 30.
                pageRect.Width *= (float)scaleX;
                pageRect.Height *= (float)scaleY;

                // calculate the shifting to center scaled page contents
                centerX = (page.MediaBox.Width - pageRect.Width) / 2;
                centerY = (page.MediaBox.Height - pageRect.Height) / 2;

                // shift the rect for scaled form
                pageRect.X += centerX;
                pageRect.Y += centerY;
                // The extra offset is added after centring, so it moves content away from the
                // exact centre.
                pageRect.Offset(offset);

                // change page size
                page.MediaBox = pageRect;

                // draw scaled form on the page
                using (PdfGraphics graphics = PdfGraphics.FromPage(page))
                    graphics.DrawForm(form, pageRect);
            }
            finally
            {
                // restore rotation after transformation
                page.Rotate = rotation;
            }

            // scale annotations            
            if (page.Annotations == null) return;
            // Annotations are shifted by the centring amounts and the extra offset, so they stay
            // aligned with the moved content.
            foreach (PdfAnnotation annotation in page.Annotations)
                ScaleAnnotation(annotation, centerX + offset.X, centerY + offset.Y, scaleX, scaleY);
        }

        /// <summary>
        /// Scales the specified annotation using the specified parameters.
        /// </summary>
        /// <param name="annotation">The annotation.</param>
        /// <param name="dx">The dx.</param>
        /// <param name="dy">The dy.</param>
        /// <param name="scaleY">The scale y.</param>
        /// <param name="scaleX">The scale x.</param>
        public static void ScaleAnnotation(PdfAnnotation annotation, float dx, float dy,
            double scaleX, double scaleY)
        {
            // The X and Y positions are multiplied too, so the rectangle is scaled about the page
            // origin, and the centring shift is added afterwards.
            var rect = ScaleRect(annotation.Rectangle, scaleX, scaleY);
            rect.Offset(dx, dy);
            annotation.Rectangle = rect;
        }
       
                /// <summary>
                /// Scales the form using the specified scale x and scale y.
                /// </summary>
                /// <param name="form">The form.</param>
                /// <param name="scaleX">The scale x.</param>
                /// <param name="scaleY">The scale y.</param>
                public static void ScaleForm(PdfFormXObjectResource form, double scaleX, double scaleY)
        {                        
            // The current content is copied into a new form before the bounding box changes, then
            // drawn back into the resized box.
            PdfFormXObjectResource origForm = new PdfFormXObjectResource(form.Document, form);
            
            // change the clipping rectangle (or bounding box) of the form
            form.BoundingBox = ScaleRect(form.BoundingBox, scaleX, scaleY);

            // update transformation matrix of form            
            using (PdfGraphics graphics = PdfGraphics.FromForm(form))
                graphics.DrawForm(origForm, form.BoundingBox);
        }

        /// <summary>
        /// Scales the rectangle using the specified scale x and scale y.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="scaleX">The scale x.</param>
        /// <param name="scaleY">The scale y.</param>
        public static RectangleF ScaleRect(RectangleF rect, double scaleX, double scaleY)
        {
            // A scale of 0 makes the rectangle empty, and a negative scale flips it.
            rect.X *= (float)scaleX;
            rect.Y *= (float)scaleY;
            rect.Width *= (float)scaleX;
            rect.Height *= (float)scaleY;

            return rect;
        }
    }
}
