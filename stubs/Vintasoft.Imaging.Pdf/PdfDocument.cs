// Stand-in for VintaSoft PDF: document, pages, controller, decoder and encoder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Vintasoft.Imaging.Pdf.Security;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Fonts;
using Vintasoft.Imaging.Pdf.Tree.Annotations;

namespace Vintasoft.Imaging.Pdf
{
    public enum PdfFormat { Pdf_12, Pdf_13, Pdf_14, Pdf_15, Pdf_16, Pdf_17 }
    public enum PdfCompression { None, Flate, Jpeg, Ccitt, Lzw, Zip }

    public class PdfDocumentEventArgs : EventArgs
    {
        public PdfDocumentEventArgs(PdfDocument document) { Document = document; }
        public PdfDocument Document { get; }
    }

    public class PdfDocument : IDisposable
    {
        private readonly string _filename;
        internal readonly List<(Bitmap Image, string Text)> AddedImagePages = new List<(Bitmap, string)>();

        /// <summary>Opens the PDF held in the stream (pages and media boxes are read).</summary>
        public PdfDocument(Stream stream)
        {
            var bytes = new MemoryStream();
            long position = stream.CanSeek ? stream.Position : 0;
            stream.CopyTo(bytes);
            if (stream.CanSeek) stream.Position = position;
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(bytes.ToArray());
            if (!text.StartsWith("%PDF")) throw new ImagingException("The stream holds no PDF document.");
            IsEncrypted = Regex.IsMatch(text, @"/Encrypt\s");
            var boxes = Regex.Matches(text, @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]")
                .Cast<Match>().Select(m => RectangleF.FromLTRB(F(m, 1), F(m, 2), F(m, 3), F(m, 4))).ToList();
            int pages = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
            var defaultBox = boxes.Count > 0 ? boxes[0] : new RectangleF(0, 0, 612, 792);
            // a media box given once in the page tree serves every page
            var pageBoxes = boxes.Count > pages ? boxes.Skip(boxes.Count - pages).ToList() : boxes;
            for (int i = 0; i < pages; i++)
                Pages.Add(new PdfPage(this, i < pageBoxes.Count ? pageBoxes[i] : defaultBox));
            if (IsEncrypted) PdfDocumentController.OnAuthenticateRequest(this);
        }

        /// <summary>Creates a new, empty document that <see cref="SaveChanges"/> writes to the file.</summary>
        public PdfDocument(string filename, PdfFormat format)
        {
            _filename = filename;
            Format = format;
        }

        private static float F(Match m, int group) => float.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture);

        public PdfFormat Format { get; }
        public bool IsEncrypted { get; }
        public AuthorizationResult AuthorizationResult { get; private set; } = AuthorizationResult.Denied;
        public PdfPageCollection Pages { get; } = new PdfPageCollection();
        public PdfFontManager FontManager { get; } = new PdfFontManager();

        /// <summary>
        /// Authenticates with a password. This stand-in holds no PDF decryption, so an encrypted
        /// document is never opened; a document without encryption needs no password.
        /// </summary>
        public AuthorizationResult Authenticate(string password)
        {
            AuthorizationResult = IsEncrypted ? AuthorizationResult.Denied : AuthorizationResult.User;
            return AuthorizationResult;
        }

        /// <summary>The XObject resources used more than once; the plain model holds none.</summary>
        public PdfResource[] GetMultipleUsedXObjectResources() => new PdfResource[0];

        public void RemoveUnusedNamedResources() { }

        /// <summary>Writes the pages added to a new document to its file.</summary>
        public void SaveChanges()
        {
            if (_filename == null) return;
            using (var fs = new FileStream(_filename, FileMode.Create, FileAccess.Write))
                PdfWriter.Write(fs, AddedImagePages.Select(p => (p.Image, p.Text)).ToList(), null);
        }

        public void Dispose()
        {
            foreach (var page in AddedImagePages) page.Image.Dispose();
            AddedImagePages.Clear();
        }
    }

    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly List<PdfPage> _pages = new List<PdfPage>();
        public int Count => _pages.Count;
        public PdfPage this[int index] => _pages[index];
        internal void Add(PdfPage page) => _pages.Add(page);
        public IEnumerator<PdfPage> GetEnumerator() => _pages.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class PdfDocumentController
    {
        /// <summary>Raised when an encrypted document is opened, so a password can be given.</summary>
        public static event EventHandler<PdfDocumentEventArgs> AuthenticateRequest;

        internal static void OnAuthenticateRequest(PdfDocument document)
            => AuthenticateRequest?.Invoke(null, new PdfDocumentEventArgs(document));

        /// <summary>The PDF page an image was rendered from; null for any other image.</summary>
        public static PdfPage GetPageAssociatedWithImage(VintasoftImage image)
            => image?.SourceInfo.Decoder is Codecs.Decoders.PdfDecoder decoder ? decoder.Document.Pages[image.SourceInfo.PageIndex] : null;
    }
}

namespace Vintasoft.Imaging.Pdf.Security
{
    public enum AuthorizationResult { Denied, User, Owner }
}

namespace Vintasoft.Imaging.Codecs.Decoders
{
    using Vintasoft.Imaging.Pdf;

    public class PdfDecoder : DecoderBase
    {
        internal PdfDecoder(System.IO.Stream stream) { Document = new PdfDocument(stream); }
        public PdfDocument Document { get; }
        public override string Name => "Pdf";
        public override int PageCount => Document.Pages.Count;
        internal override bool IsVector => true;
        internal override Bitmap RenderPage(int pageIndex, RenderingSettings settings)
            => Document.Pages[pageIndex].Render(settings?.Resolution ?? new Resolution(96, 96));
    }
}

namespace Vintasoft.Imaging.Codecs.Encoders
{
    using Vintasoft.Imaging.Pdf;

    public enum PdfImageCompression { Auto, None, Flate, Jpeg, Ccitt, Lzw, Zip }

    public class PdfEncoderSettings
    {
        public PdfImageCompression Compression { get; set; } = PdfImageCompression.Auto;
        public string DocumentProducer { get; set; }
    }

    public class PdfEncoder : EncoderBase
    {
        public PdfEncoderSettings Settings { get; set; } = new PdfEncoderSettings();
        public PdfFormat DocumentFormat { get; set; } = PdfFormat.Pdf_14;

        /// <summary>Writes a new PDF with one page per image (the image at its own resolution).</summary>
        internal override void SaveImages(IList<VintasoftImage> images, Stream stream, Action<VintasoftImage, int> saving)
        {
            var pages = new List<(Bitmap, string)>();
            for (int i = 0; i < images.Count; i++)
            {
                saving?.Invoke(images[i], i);
                pages.Add((images[i].Bitmap, null));
            }
            PdfWriter.Write(stream, pages, Settings.DocumentProducer);
        }
    }
}
