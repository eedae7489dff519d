// Stand-in for VintaSoft's searchable-PDF builder: each page is added to the document as its image
// with the recognized text beside it; the document writes them when its changes are saved.
using Vintasoft.Imaging.Ocr.Results;

namespace Vintasoft.Imaging.Pdf.Ocr
{
    public enum PdfPageCreationMode { AutoDetectSize, ImageSize }

    public class PdfDocumentBuilder
    {
        private readonly PdfDocument _document;

        public PdfDocumentBuilder(PdfDocument document) { _document = document; }

        public PdfCompression ImageCompression { get; set; } = PdfCompression.Flate;
        public PdfPageCreationMode PageCreationMode { get; set; } = PdfPageCreationMode.AutoDetectSize;

        public void AddPage(VintasoftImage image, OcrPage page)
            => _document.AddedImagePages.Add((image.GetAsBitmap(), page?.GetFormattedText()));
    }
}
