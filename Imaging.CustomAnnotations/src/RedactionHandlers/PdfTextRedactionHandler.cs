/*
 * Redacts text on the PDF page linked to an image by using a polygon redaction annotation. When
 * the fill is opaque enough, text inside each rectangle of Regions is removed. Then the polygon is
 * drawn into the page, and the reason text is sized against the polygon's points. Every path
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Pdf.Tree.Fonts;

namespace Imaging.CustomAnnotations.RedactionHandlers
{
    class PdfTextRedactionHandler : IRedactionHandler
    {
        public AnnotationData Execute(VintasoftImage image, AnnotationData annData, Color penColor, Color brushColor, Color reasonBrushColor, IDictionary<Guid, string> reasons, byte fillBrushThreshold)
        {
            PolygonRedactionAnnotationData data = annData as PolygonRedactionAnnotationData;
            if (data == null)
                throw new Exception("Invalid object. Expecting PolygonRedactionAnnotationData");

            var page = PdfDocumentController.GetPageAssociatedWithImage(image);
            data.Border = false;
            if (brushColor.A >= fillBrushThreshold)
            {
                data.FillBrush = new AnnotationSolidBrush(brushColor);
                // Only text is removed, and only inside Regions rather than the polygon outline;
                // images and vector graphics under the polygon remain.
                page.RemoveText(data.Regions);
            }


            var poly = (PdfPolygonAnnotation)Helpers.VintasoftHelper.ConvertPdfAnnotation(image, data, page);

            PdfBrush pdfbrush = new PdfBrush(reasonBrushColor);

            using (PdfGraphics g = page.GetGraphics())
            {
                g.DrawAnnotation(poly);
                
                string text = "";
                if (reasons.ContainsKey(data.ReasonId))
                    text = reasons[data.ReasonId];
                if (string.IsNullOrWhiteSpace(text))
                    return null;

                // The polygon's page points feed a fitter that the size helper uses to return the
                // rectangle the text is drawn into.
                var rectFitter = MergeOverlappingRect.CreateFitter(new List<PointF>(poly.Points));

                TextAnnotationData td = new TextAnnotationData();
                RectangleF i = Helpers.VintasoftHelper.CalculateTextSize(td, image, text, 8, 14, null, "...", reasonBrushColor, brushColor, rectFitter);

                // An empty rectangle from the helper skips the text, leaving just the polygon
                // drawn above.
                if (!i.IsEmpty)
                {
                    PdfFont pdffont = page.Document.FontManager.CreateSimpleFontFromTrueTypeFont(@"C:\Windows\Fonts\Arial.ttf");
                    if (pdffont == null)
                        pdffont = page.Document.FontManager.GetStandardFont(PdfStandardFontType.Helvetica);

                    g.DrawString(td.Text, pdffont, td.Font.Size, pdfbrush, i, PdfContentAlignment.Left | PdfContentAlignment.Right | PdfContentAlignment.Top | PdfContentAlignment.Bottom, false);

                }
            }
            return null;
        }
    }
}
