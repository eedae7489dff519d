/*
 * Defines the one call each redaction strategy implements: it takes an image, one mark, its
 * colors, reason texts and a threshold, and returns an annotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;

namespace Imaging.CustomAnnotations.RedactionHandlers
{
    interface IRedactionHandler
    {
        AnnotationData Execute(VintasoftImage image, AnnotationData annData, Color penColor, Color brushColor,
            Color reasonBrushColor, IDictionary<Guid, string> reasons, byte fillBrushThreshold);
    }
}
