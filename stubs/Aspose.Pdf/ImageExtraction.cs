// Stand-in for Aspose.Pdf.Facades.PdfExtractor's image check (ExtractImage, HasNextImage) as
// 063's PDF metadata reader calls it. Image XObjects are streams, and streams are never packed in
// object streams, so their dictionaries stand in the file as text even when the file is
// compressed or encrypted: the file has images when one dictionary says /Subtype /Image. Both
// modes count every image defined in the file.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Pdf
{
    public enum ExtractImageMode
    {
        DefinedInResources,
        ActuallyUsed
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfExtractor : IDisposable
    {
        private static readonly Regex ImageSubtype = new Regex(@"/Subtype\s*/Image\b", RegexOptions.Compiled);

        private string _text;
        private int _imageCount;
        private int _imagesTaken;

        public string Password { get; set; }

        public ExtractImageMode ExtractImageMode { get; set; }

        public void BindPdf(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _text = Encoding.GetEncoding("ISO-8859-1").GetString(copy.ToArray());
            }
            if (!_text.StartsWith("%PDF", StringComparison.Ordinal))
                throw new InvalidDataException("The stream is not a PDF file.");
        }

        public void ExtractImage()
        {
            _imageCount = ImageSubtype.Matches(_text ?? string.Empty).Count;
            _imagesTaken = 0;
        }

        public bool HasNextImage() => _imagesTaken < _imageCount;

        public void Dispose()
        {
            _text = null;
        }
    }
}
