/*
 * Burns a rectangular redaction into the PDF page linked to an image. When the fill colour's alpha
 * meets the threshold, it removes text, XObjects, vector graphics and images under the box. It
 * then draws the annotation and any reason text into the page content. Two fields cache the
 * XObject resources that the last seen document uses more than once, so repeated calls on one
 * document reuse that list. Every path returns null, so the result exists only in the page
 * content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Content;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Pdf.Tree.Fonts;

namespace Imaging.CustomAnnotations.RedactionHandlers
{
    class PdfAreaRedactionHandler : IRedactionHandler
    {
        /// <summary>
        /// Multiply used XObject resources of _activeDocument; the list is rebuilt only when a page
        /// from a different document arrives.
        /// </summary>
        PdfResource[] _duplicatedXObjectResources;
        PdfDocument _activeDocument;

        public AnnotationData Execute(VintasoftImage image, AnnotationData annData, Color penColor, Color brushColor, Color reasonBrushColor, IDictionary<Guid, string> reasons, byte fillBrushThreshold)
        {
            RedactionAnnotationData data = annData as RedactionAnnotationData;
            if (data == null)
                throw new Exception("Invalid object. Expecting RedactionAnnotationData");

            var page = PdfDocumentController.GetPageAssociatedWithImage(image);
            data.Border = false;

            // The bounding box is converted from image DIP space to PDF page coordinates, because
            // every removal call below takes page-space rectangles.
            RectangleF visibleRect = Helpers.VintasoftHelper.GetTransformFromDipSpaceToPdfPageSpace(image, data.GetBoundingBox());

            // An alpha below the threshold means a see-through fill, so the content underneath is
            // kept and only the overlay is drawn; e.g. with a threshold of 128, an alpha of 100
            // skips all removal.
            if (brushColor.A >= fillBrushThreshold)
            {
                data.FillBrush = new AnnotationSolidBrush(brushColor);

                if (_activeDocument == null || _activeDocument != page.Document)
                {
                    _activeDocument = page.Document;
                    _duplicatedXObjectResources = _activeDocument.GetMultipleUsedXObjectResources();
                }
                // Shared XObjects that the box touches are duplicated first, so removing their
                // content on this page works on a page-local copy rather than on the resource that
                // other references use.
                using (PdfContentXObjectEditor xObjEditor = new PdfContentXObjectEditor(page, true, true))
                {
                    foreach (var xObject in xObjEditor.FindXObjects(new RectangleF[] { visibleRect }))
                    {
                        if (_duplicatedXObjectResources.Contains(xObject.XObjectResource))
                            xObjEditor.DuplicateXObjectResource(xObject);
                    }


                    xObjEditor.SaveChanges();
                }

                page.RemoveText(new RectangleF[] { visibleRect });
                page.RemoveXObjects(true, true, true, new RectangleF[] { visibleRect });
                page.RemoveVectorGraphics(new RectangleF[] { visibleRect });
                page.ClearImages(new RectangleF[] { visibleRect });
                // This runs after the removals so that resources they left unreferenced are
                // dropped too.
                page.Document.RemoveUnusedNamedResources();
            }

            var rect = (PdfRectangularAnnotation)Helpers.VintasoftHelper.ConvertPdfAnnotation(image, data, page);

            using (PdfGraphics g = page.GetGraphics())
            {
                g.DrawAnnotation(rect);

                // draw text after annotation so we get interlacing
                string text = "";

                if (reasons.ContainsKey(data.ReasonId))
                    text = reasons[data.ReasonId];
                // With no reason text nothing more is drawn; the annotation is already in the
                // page, and returning here still disposes the graphics.
                if (string.IsNullOrWhiteSpace(text))
                    return null;

                data.Size = rect.Rectangle.Size;
                TextAnnotationData td = new TextAnnotationData();
                
                Helpers.VintasoftHelper.CalculateTextSize(td, image, text, 8, 14, annData, "...", reasonBrushColor, brushColor, null);
                // If the TrueType font cannot be created, the standard Helvetica font is used
                // instead.
                PdfFont pdffont = page.Document.FontManager.CreateSimpleFontFromTrueTypeFont(@"C:\Windows\Fonts\Arial.ttf");
                if (pdffont == null)
                    pdffont = page.Document.FontManager.GetStandardFont(PdfStandardFontType.Helvetica);

                PdfBrush pdfbrush = new PdfBrush(reasonBrushColor);
                g.DrawString(td.Text, pdffont, td.Font.Size, pdfbrush, rect.Rectangle, PdfContentAlignment.Left | PdfContentAlignment.Right | PdfContentAlignment.Top | PdfContentAlignment.Bottom, false);
            }

            
            
            return null;
        }
    }
}
