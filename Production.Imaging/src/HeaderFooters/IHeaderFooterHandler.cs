/*
 * Contract for stamping header, footer, left and right text onto a Vintasoft image in a given
 * font, optionally resizing the image, with an annotation collection.
 */
using Production.Imaging.Common.Models;
using System.Drawing;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;

namespace Production.Imaging.HeaderFooters
{
    internal interface IHeaderFooterHandler
    {
        void Execute(VintasoftImage image, bool resizeImage, Font font, TextLine header, TextLine footer, TextLine leftText, TextLine rightText, AnnotationDataCollection annotationDataCollection);
    }
}
