/*
 * Replaces each redaction mark in an annotation collection with the annotation a handler builds
 * for it. Redact filters the collection down to the two redaction mark types, derives pen, brush
 * and text colors from each mark's solid fill, then picks a handler by mark type and by whether
 * the image was decoded from a PDF. Each handler's output is added to the collection, and the
 * original mark is removed and disposed, so the collection is changed in place. The first PDF
 * document touched is kept so that Dispose can drop its unused named resources afterwards.
 * Failures are returned as a Result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Imaging.CustomAnnotations.Helpers;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Pdf;

namespace Imaging.CustomAnnotations.RedactionHandlers
{
    public class RedactionHandler : IDisposable
    {
        /// <summary>
        /// Guards the page-type flag, the cached document and the changes made to the annotation
        /// collection.
        /// </summary>
        private readonly object _lock = new object();
        private bool _isPdfPage;
        /// <summary>
        /// Set from the first PDF page met during Redact; Dispose cleans it up and clears it.
        /// </summary>
        private PdfDocument _pdfDocument;
        internal const int MaxReasonFontSize = 14;
        internal const int MinReasonFontSize = 8;
        internal const string ReasonTooLong = "...";
        /// <summary>
        /// Passed unchanged to every handler as its fill brush threshold.
        /// </summary>
        internal const byte TransparentBrushThreshold = 250;

        /// <summary>
        /// Redact information.
        /// </summary>
        /// <param name="image">The source image.</param>
        /// <param name="annList">The collection of annotation data.</param>
        /// <param name="reasons">The reasons for redacting as the guid and the text corresponding to it.</param>
        public Result Redact(VintasoftImage image, AnnotationDataCollection annList, IDictionary<Guid, string> reasons, bool isBlackAndWhiteProduction, bool isOpaque = true)
        {
            // Null or empty input is reported rather than thrown, and annList is left untouched.
            if (annList == null || annList.Count == 0)
            {
                return new Result(Result.ErrorTypes.AnnotationCollectionEmpty);
            }
            // Materialized to a list because the loop below removes marks from annList, which
            // would otherwise change the collection while it is being enumerated.
            List<AnnotationData> redactionAnnotations = annList.Where(a => a is RedactionAnnotationData || a is PolygonRedactionAnnotationData).ToList();

            if (redactionAnnotations.Count == 0)
            {
                return new Result(Result.ErrorTypes.NoRedactionAnnotationsFound);
            }

            try
            {
                lock (_lock)
                {
                    // Decided once per call from the image's decoder, so all marks on this image
                    // share the same PDF or raster path.
                    _isPdfPage = image.SourceInfo.Decoder is Vintasoft.Imaging.Codecs.Decoders.PdfDecoder;
                }
                // Declared outside the loop, so a mark without a solid fill reuses the text color
                // chosen for the previous mark (white for the first one).
                Color fontColor = Color.White;
                foreach (AnnotationData redactionAnnotation in redactionAnnotations)
                {
                    Color penColor = Color.Black;
                    Color brushColor = Color.Black;
                    AnnotationSolidBrush brush = redactionAnnotation.FillBrush as AnnotationSolidBrush;
                    if (brush != null)
                    {
                        // Black-and-white production overwrites the mark's own brush color before
                        // any colors are derived from it.
                        if (isBlackAndWhiteProduction)
                            brush.Color = Color.Black;
                        // Example: a black fill gives brightness 0, which is at most 127, so the
                        // text is white; a white fill gives 255, so the text is black.
                        fontColor = GraphicsHelpers.PreferMarkupForegroundColor(brush.Color);
                        // Forcing alpha to 255 keeps the RGB values but makes the fill fully
                        // opaque; otherwise the mark's own alpha passes through.
                        if (isOpaque)
                        {
                            penColor = Color.FromArgb(255, brush.Color);
                            brushColor = Color.FromArgb(255, brush.Color);
                        }
                        else
                        {
                            penColor = brush.Color;
                            brushColor = brush.Color;
                        }
                    }
                    IRedactionHandler redactionHandler = null;
                    // Polygon marks go to the PDF text handler on a PDF page and to the image
                    // handler otherwise.
                    if (redactionAnnotation is PolygonRedactionAnnotationData)
                    {
                        if (_isPdfPage)
                        {
                            redactionHandler = new PdfTextRedactionHandler();
                        }
                        else
                        {
                            redactionHandler = new ImageRedactionHandler();
                        }
                    }
                    else if (redactionAnnotation is RedactionAnnotationData)
                    {
                        // Rectangle marks on a PDF page go to the area handler; on a raster image
                        // both mark types share the image handler.
                        if (_isPdfPage)
                        {
                            redactionHandler = new PdfAreaRedactionHandler();
                        }
                        else
                        {
                            redactionHandler = new ImageRedactionHandler();
                        }
                    }
                    // A throw here is caught below and returned as an Exception result, with
                    // earlier marks already replaced.
                    if (redactionHandler == null)
                        throw new Exception("Invalid redaction object");

                    // The computed text color is passed in the reason brush color slot.
                    AnnotationData annotationData = redactionHandler.Execute(image, redactionAnnotation, penColor, brushColor, fontColor, reasons, TransparentBrushThreshold);
                    lock (_lock)
                    {
                        if (annotationData != null)
                        {
                            annList.Add(annotationData);
                        }
                        // Only the first PDF page's document is cached, so Dispose acts on that
                        // one document.
                        if (_isPdfPage && _pdfDocument == null)
                        {
                            _pdfDocument = PdfDocumentController.GetPageAssociatedWithImage(image).Document;
                        }
                        // The mark is removed even when the handler returned null, so it leaves
                        // the collection either way.
                        annList.Remove(redactionAnnotation);
                        // Disposed after removal, so the caller must not use this mark object
                        // again.
                        redactionAnnotation.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                // Marks handled before the failure stay replaced in annList; later marks are left
                // as they were.
                return new Result(Result.ErrorTypes.Exception, exception);
            }
            return new Result(Result.ErrorTypes.Successful);
        }

        /// <summary>
        /// Represents the result of redacting operation.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// Represents the type of the error.
            /// </summary>
            public enum ErrorTypes
            {
                Successful,
                AnnotationCollectionEmpty,
                NoRedactionAnnotationsFound,
                Exception
            }

            /// <summary>
            /// Gets the type of the error.
            /// </summary>
            /// <value>
            /// The type of the error.
            /// </value>
            public ErrorTypes ErrorType { get; }

            /// <summary>
            /// Gets the exception.
            /// </summary>
            /// <value>
            /// The exception.
            /// </value>
            public Exception Exception { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Result"/> class.
            /// </summary>
            internal Result(ErrorTypes type, Exception e = null)
            {
                ErrorType = type;
                Exception = e;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Does nothing if Redact never handled a PDF page; clearing the field makes a second
            // Dispose a no-op.
            if (_pdfDocument != null)
            {
                _pdfDocument.RemoveUnusedNamedResources();
                _pdfDocument = null;
            }
        }
    }
}
