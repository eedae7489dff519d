/*
 * Builds a borderless text annotation that carries the redaction reason for any annotation
 * exposing a reason ID; the image is left unchanged, and the caller receives the text annotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;

namespace Imaging.CustomAnnotations.RedactionHandlers
{
    class ImageRedactionHandler : IRedactionHandler
    {
        public AnnotationData Execute(VintasoftImage image, AnnotationData annData, Color penColor, Color brushColor, Color reasonBrushColor, IDictionary<Guid, string> reasons, byte fillBrushThreshold)
        {
            IRedactionReason data = annData as IRedactionReason;
            if (data == null)
                throw new Exception("Invalid object. Expecting RedactionAnnotationData or PolygonRedactionAnnotationData");

            // A reason ID missing from the dictionary leaves the text empty instead of failing,
            // and the size helper still runs.
            string text = "";
            if (reasons.ContainsKey(data.ReasonId))
                text = reasons[data.ReasonId];

            var td = new TextAnnotationData();
            td.Border = false;
            Helpers.VintasoftHelper.CalculateTextSize(td, image, text, 8, 14, annData, "...", reasonBrushColor, brushColor, null);
            return td;
        }
    }
}
