// Stand-in for VintaSoft Annotation PDF support: annotation to PDF annotation conversion.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Vintasoft.Imaging.Annotation.UI;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Annotations;
using Vintasoft.Imaging.Utils;

namespace Vintasoft.Imaging.Annotation.Pdf
{
    public static class AnnotationConverter
    {
        /// <summary>
        /// PDF annotations (in page space) for the annotations of an image of the page rendered at
        /// the resolution; polygons give polygon annotations, all others rectangular ones.
        /// </summary>
        public static PdfAnnotation[] ConvertToPdfAnnotations(AnnotationDataCollection annotations, Resolution resolution, PdfPage page)
        {
            var dipToPage = AffineMatrix.CreateScaling(resolution.Horizontal / 96.0, resolution.Vertical / 96.0)
                * page.GetTransformFromImageSpaceToPageSpace(resolution);
            var result = new List<PdfAnnotation>();
            foreach (var data in annotations)
            {
                var view = AnnotationViewFactory.CreateView(data);
                var rect = GraphicsUtils.TransformRect(data.GetBoundingBox(), dipToPage);
                void Appearance(Graphics g, AffineMatrix pageToImage)
                {
                    var state = g.Save();
                    using (var m = GdiConverter.Convert(dipToPage * pageToImage)) g.MultiplyTransform(m);
                    view.Draw(g, new DrawingSurface(resolution));
                    g.Restore(state);
                }
                if (data is PolygonAnnotationData polygon)
                    result.Add(new PdfPolygonAnnotation(rect, polygon.Points.Select(dipToPage.Transform).ToArray(), Appearance));
                else
                    result.Add(new PdfRectangularAnnotation(rect, Appearance));
            }
            return result.ToArray();
        }
    }
}
