// Part of the Aspose.Pdf stand-in, for the members 021 ResizingEngine calls: a page's box
// (/MediaBox, inherited from the page tree), resizing it, telling whether its content draws paths,
// and saving the document with the new boxes (an incremental update written after the original
// bytes). A new document (054's report) takes pages and is saved as text lines (TextLayout.cs).
// Rendering a page to TIFF, building pages from images, adding pages to an opened document and
// joining documents need a PDF renderer, which this stand-in does not have: those members throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Pdf
{
    public partial class Document
    {
        private PdfText source;

        /// <summary>A new, empty document: pages are added to it and laid out as text when it is saved.</summary>
        public Document()
        {
            Pages = new PageCollection(new List<Page>()) { IsNew = true };
            Info = new DocumentInfo(new Dictionary<string, string>());
            EmbeddedFiles = new EmbeddedFileCollection(0);
        }

        public Document(string filename, bool isManagingStream)
            : this(Load(filename))
        {
            source = Pages.FirstOrDefault()?.Source;
            sourceText = source == null ? null : source.Text;
        }

        public Document(Stream input, bool isManagingStream)
            : this(new PdfText(input))
        {
            source = Pages.FirstOrDefault()?.Source;
            sourceText = source == null ? null : source.Text;
        }

        private string sourceText;

        private static PdfText Load(string filename)
        {
            using (var file = File.OpenRead(filename))
            {
                return new PdfText(file);
            }
        }

        public void Save(string outputFileName)
        {
            // The whole document is built in memory first, because it may be saved over its source.
            var output = new MemoryStream();
            Save(output);
            File.WriteAllBytes(outputFileName, output.ToArray());
        }

        public void Save(Stream outputStream)
        {
            if (Pages.IsNew)
            {
                SaveLaidOut(outputStream);
                return;
            }
            if (sourceText == null)
                throw Renderer.NotAvailable("writing a PDF document without pages");
            var latin1 = Encoding.GetEncoding(28591);
            var text = new StringBuilder(sourceText);
            if (!sourceText.EndsWith("\n")) text.Append('\n');

            var offsets = new SortedDictionary<int, int>();
            foreach (var page in Pages.Where(p => p.Changed))
            {
                int number = source.Objects.First(o => ReferenceEquals(o.Value, page.Dictionary)).Key;
                string box = "/MediaBox [" + string.Join(" ", new[] { page.Rect.LLX, page.Rect.LLY, page.Rect.URX, page.Rect.URY }
                    .Select(v => v.ToString("0.###", CultureInfo.InvariantCulture))) + "]";
                string body = Regex.IsMatch(page.Dictionary, @"/MediaBox\s*\[")
                    ? Regex.Replace(page.Dictionary, @"/MediaBox\s*\[[^\]]*\]", box)
                    : ReplaceFirst(page.Dictionary, "<<", "<<" + box);
                body = Regex.Replace(body, @"/CropBox\s*\[[^\]]*\]", "");
                offsets[number] = text.Length;
                text.Append(number).Append(" 0 obj").Append(body).Append("endobj\n");
            }

            string trailer = source.Trailer ?? "";
            int size = Math.Max(source.Objects.Keys.DefaultIfEmpty(0).Max() + 1, int.TryParse(PdfText.Entry(trailer, "Size"), out var s) ? s : 0);
            var previous = Regex.Match(sourceText, @"startxref\s*(\d+)", RegexOptions.RightToLeft);
            int xref = text.Length;
            text.Append("xref\n");
            foreach (var entry in offsets)
            {
                text.Append(entry.Key).Append(" 1\n").Append(entry.Value.ToString("D10")).Append(" 00000 n \n");
            }
            text.Append("trailer\n<< /Size ").Append(size).Append(" /Root ").Append(PdfText.Entry(trailer, "Root"));
            if (PdfText.Entry(trailer, "Info") != null) text.Append(" /Info ").Append(PdfText.Entry(trailer, "Info"));
            if (previous.Success) text.Append(" /Prev ").Append(previous.Groups[1].Value);
            text.Append(" >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");

            var bytes = latin1.GetBytes(text.ToString());
            outputStream.Write(bytes, 0, bytes.Length);
        }

        private static string ReplaceFirst(string text, string find, string replacement)
        {
            int at = text.IndexOf(find, StringComparison.Ordinal);
            return at < 0 ? text : text.Substring(0, at) + replacement + text.Substring(at + find.Length);
        }
    }

    public partial class PageCollection
    {
        /// <summary>1-based, as in the library.</summary>
        public Page this[int index] => _pages[index - 1];

        /// <summary>True for the pages of a new document (see Document()).</summary>
        internal bool IsNew { get; set; }

        public Page Add()
        {
            if (!IsNew)
                throw Renderer.NotAvailable("adding a page to an opened document");
            var page = new Page(new List<Annotations.Annotation>()) { Owner = this };
            _pages.Add(page);
            return page;
        }

        internal int IndexOf(Page page) => _pages.IndexOf(page);

        /// <summary>Puts a page that the layout ran on to right after the page it came from.</summary>
        internal Page InsertAfter(Page page)
        {
            var next = new Page(new List<Annotations.Annotation>()) { Owner = this };
            _pages.Insert(_pages.IndexOf(page) + 1, next);
            return next;
        }

        public Page Insert(int pageNumber)
        {
            throw Renderer.NotAvailable("inserting a page");
        }

        public void Delete(int index)
        {
            throw Renderer.NotAvailable("deleting a page");
        }
    }

    public partial class Page
    {
        private Rectangle rect;

        internal string Dictionary { get; set; }

        internal PdfText Source { get; set; }

        internal bool Changed { get; private set; }

        /// <summary>The collection of a new document's page (null for an opened document's).</summary>
        internal PageCollection Owner { get; set; }

        public int Number => Source == null ? (Owner == null ? 0 : Owner.IndexOf(this) + 1) : 1 + Source.Objects.Values.Where(o => Regex.IsMatch(o, @"/Type\s*/Page(?![s\w])")).TakeWhile(o => !ReferenceEquals(o, Dictionary)).Count();

        public Rectangle Rect
        {
            get => rect ?? (rect = ReadMediaBox());
            set { rect = value; Changed = true; }
        }

        public PageInfo PageInfo { get; } = new PageInfo();

        public Paragraphs Paragraphs { get; } = new Paragraphs();

        public Rectangle GetPageRect(bool considerRotation)
        {
            var r = Rect;
            bool turned = considerRotation && int.TryParse(Inherited("Rotate"), out var rotate) && Math.Abs(rotate) % 180 == 90;
            return turned ? new Rectangle(r.LLY, r.LLX, r.URY, r.URX, true) : r;
        }

        public void Resize(PageSize newSize)
        {
            Rect = new Rectangle(0, 0, newSize.Width, newSize.Height, true);
        }

        /// <summary>
        /// True when the page's content streams build and paint paths (lines, curves, rectangles).
        /// </summary>
        public bool HasVectorGraphics()
        {
            var contents = PdfText.Entry(Dictionary, "Contents");
            if (contents == null) return false;
            var list = contents.StartsWith("[") ? contents : (Source.Object(contents) is string o && o.TrimStart().StartsWith("[") ? o : contents);
            var content = new StringBuilder();
            foreach (Match r in Regex.Matches(list, @"\d+\s+\d+\s+R"))
                content.Append(StreamText(Source.Object(r.Value))).Append('\n');
            string ops = content.ToString();
            return Regex.IsMatch(ops, @"(^|\s)(re|l|c|v|y)(\s|$)") && Regex.IsMatch(ops, @"(^|\s)(S|s|f|F|f\*|B|B\*|b|b\*)(\s|$)");
        }

        public void AddImage(Stream imageStream, Rectangle imageRect, Matrix matrix = null, bool autoAdjustRectangle = true)
        {
            throw Renderer.NotAvailable("placing an image on a page");
        }

        private Rectangle ReadMediaBox()
        {
            var box = Inherited("MediaBox");
            var v = box == null ? new double[0] : Regex.Matches(box, @"[-+]?\d*\.?\d+").Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != 4) throw new InvalidDataException("The page has no /MediaBox.");
            return new Rectangle(v[0], v[1], v[2], v[3], true);
        }

        private string Inherited(string key)
        {
            string node = Dictionary;
            for (int depth = 0; node != null && depth < 32; depth++)
            {
                var value = PdfText.Entry(node, key);
                if (value != null) return Source.Object(value) ?? value;
                node = Source?.Object(PdfText.Entry(node, "Parent"));
            }
            return null;
        }

        private static string StreamText(string obj)
        {
            if (obj == null) return "";
            var m = Regex.Match(obj, @"stream\r?\n(.*)endstream", RegexOptions.Singleline);
            if (!m.Success) return "";
            var latin1 = Encoding.GetEncoding(28591);
            var data = latin1.GetBytes(m.Groups[1].Value);
            if (!Regex.IsMatch(obj, @"/Filter\s*/FlateDecode")) return m.Groups[1].Value;
            if (data.Length < 2) return "";
            try
            {
                using (var inflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                using (var read = new MemoryStream())
                {
                    inflate.CopyTo(read);
                    return latin1.GetString(read.ToArray());
                }
            }
            catch (InvalidDataException)
            {
                return "";
            }
        }
    }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury, bool normalizeCoordinates = true)
        {
            LLX = normalizeCoordinates ? Math.Min(llx, urx) : llx;
            LLY = normalizeCoordinates ? Math.Min(lly, ury) : lly;
            URX = normalizeCoordinates ? Math.Max(llx, urx) : urx;
            URY = normalizeCoordinates ? Math.Max(lly, ury) : ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
        public double Width => URX - LLX;
        public double Height => URY - LLY;
    }

    public class Matrix
    {
    }

    public class PageSize
    {
        public PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
        public bool IsLandscape { get; set; }
    }

    public class MarginInfo
    {
        public MarginInfo(double left, double bottom, double right, double top)
        {
            Left = left; Bottom = bottom; Right = right; Top = top;
        }

        public double Left { get; set; }
        public double Bottom { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
    }

    public class PageInfo
    {
        public bool IsLandscape { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public MarginInfo Margin { get; set; }
    }

    public partial class Paragraphs
    {
        private readonly List<object> items = new List<object>();

        public void Add(object paragraph)
        {
            items.Add(paragraph);
        }
    }

    public partial class Image
    {
        public Stream ImageStream { get; set; }
    }

    internal static class Renderer
    {
        public static NotSupportedException NotAvailable(string what)
        {
            return new NotSupportedException($"The Aspose.Pdf stand-in has no PDF renderer: {what} is not available.");
        }
    }
}

namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        public Resolution(int value)
        {
            X = Y = value;
        }

        public int X { get; }
        public int Y { get; }
    }

    public enum CompressionType { LZW, CCITT4, CCITT3, RLE, None }

    public enum ColorDepth { Default, Format24bpp, Format8bpp, Format4bpp, Format1bpp }

    public enum ShapeType { None, Landscape, Portrait }

    public class TiffSettings
    {
        public CompressionType Compression { get; set; }
        public ColorDepth Depth { get; set; }
        public ShapeType Shape { get; set; }
        public bool SkipBlankPages { get; set; }
    }

    public class TiffDevice
    {
        public TiffDevice(Resolution resolution, TiffSettings settings)
        {
            Resolution = resolution;
            Settings = settings;
        }

        public Resolution Resolution { get; }
        public TiffSettings Settings { get; }

        public void Process(Page page, Stream output)
        {
            throw Renderer.NotAvailable("rendering a page to TIFF");
        }
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileEditor
    {
        public bool Concatenate(Stream firstInputStream, Stream secondInputStream, Stream outputStream)
        {
            throw Renderer.NotAvailable("joining PDF documents");
        }
    }
}
