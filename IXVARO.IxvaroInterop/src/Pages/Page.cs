/*
 * Describes one stored page of a document: its number, OCR flag, source and colour codes, and a
 * reference to its image file. The Source and ColorType enums supply the short values held in
 * SourceId and ColorId.
 */
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Files;

namespace IXVARO.IxvaroInterop.Pages
{
    public class Page
    {
        public enum Source : short
        {
            Feeder = 1,
            Flatbed = 2,
            Imported = 3,
            TiffPdfConversion = 4,
            ManualTiffPdfConversion = 5,
            NearNativeConversion = 6,
        }

        public enum ColorType : short
        {
            BlackAndWhite = 1,
            Color = 2,
            Grayscale = 3
        }

        public Page(int pageNumber, string pageFilename, char ocrFlag, short? sourceId, short? colorId)
        {
            PageNumber = pageNumber;
            OcrFlag = ocrFlag;
            SourceId = sourceId;
            ColorId = colorId;
            // A null or empty filename is still wrapped, so Image is never null after
            // construction.
            Image = new FileReference(pageFilename);
        }

        private FileReference _image;
        public int PageNumber { get; }
        public FileReference Image
        {
            get { return _image; }
            // The setter stores a new FileReference built from the given path rather than keeping
            // the object that was passed in.
            set { _image = new FileReference(value.Path); }
        }
        public char OcrFlag { get; }
        public short? SourceId { get; }
        public short? ColorId { get; }
    }
}
