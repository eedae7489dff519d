// Stand-in for Aspose.Words (added for 044 Production.Imaging): loading with options (plain text,
// HTML, Word documents; a progress callback told at the start and end of the load), the licence
// from a stream, saving to PDF, and the table/shape/page-setup members the e-mail conversion sets.
// Text and HTML are loaded into the same node tree as a .docx (one paragraph per line). Saving to
// PDF is the plain renderer of the stand-ins: the paragraphs' text on letter pages. An encrypted
// Word file can't be decrypted here: every password is refused.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AsposeStandIn;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using LoadOptions = Aspose.Words.Loading.LoadOptions;
using SaveOptions = Aspose.Words.Saving.SaveOptions;

namespace Aspose.Words
{
    public enum SaveFormat { Unknown, Doc, Docx, Pdf, Html, Mhtml, Text, Tiff }

    public class IncorrectPasswordException : Exception
    {
        public IncorrectPasswordException(string message) : base(message) { }
    }

    public partial class License
    {
        /// <summary>A licence stream is not accepted (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(Stream stream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public partial class PageSetup
    {
        public double PageWidth { get; set; } = 612;
        public double PageHeight { get; set; } = 792;
        public double LeftMargin { get; set; } = 72;
        public double RightMargin { get; set; } = 72;
        public double TopMargin { get; set; } = 72;
        public double BottomMargin { get; set; } = 72;
    }

    public partial class Paragraph
    {
        public Section ParentSection
        {
            get
            {
                for (var n = ParentNode; n != null; n = n.ParentNode)
                    if (n is Section s) return s;
                return null;
            }
        }
    }

    public partial class Document
    {
        private static readonly XNamespace Wml = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public Document(string fileName, LoadOptions loadOptions)
            : this(Prepare(File.ReadAllBytes(fileName), fileName, loadOptions))
        {
            loadOptions?.ProgressCallback?.Notify(new DocumentLoadingArgs(100));
        }

        /// <summary>The document is read from the start of the stream.</summary>
        public Document(Stream stream, LoadOptions loadOptions)
            : this(Prepare(ReadAll(stream), null, loadOptions))
        {
            loadOptions?.ProgressCallback?.Notify(new DocumentLoadingArgs(100));
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream.CanSeek) stream.Position = 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>Gives the .docx package the node tree is read from.</summary>
        private static Stream Prepare(byte[] bytes, string fileName, LoadOptions options)
        {
            options?.ProgressCallback?.Notify(new DocumentLoadingArgs(0));
            if (options is TxtLoadOptions || (fileName != null && Path.GetExtension(fileName).Equals(".txt", StringComparison.OrdinalIgnoreCase)))
                return Package(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
            // HTML is reduced to plain text lines here, where Aspose.Words keeps its formatting
            // and structure.
            if (options is HtmlLoadOptions)
                return Package(HtmlToText(Encoding.UTF8.GetString(bytes)));
            var sniff = new FormatSniff(new MemoryStream(bytes));
            if (sniff.HasOleStream("EncryptedPackage"))
                return DecryptPackage(bytes, options?.Password);
            return new MemoryStream(bytes);
        }

        private static string HtmlToText(string html)
        {
            var body = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"<\s*(br|/p|/div|/tr|/h\d|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(body);
        }

        /// <summary>A .docx package holding one paragraph per line of the text.</summary>
        private static Stream Package(string text)
        {
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            var document = new XDocument(new XElement(Wml + "document", new XAttribute(XNamespace.Xmlns + "w", Wml),
                new XElement(Wml + "body", lines.Select(l => new XElement(Wml + "p",
                    new XElement(Wml + "r", new XElement(Wml + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), l)))))));
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                void Put(string name, string content)
                {
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(content);
                }
                Put("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Put("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                Put("word/document.xml", document.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            }
            ms.Position = 0;
            return ms;
        }

        /// <summary>Renders the document to PDF: its paragraphs' text, on pages of the first section's size.</summary>
        public void Save(string fileName, SaveOptions saveOptions)
        {
            // Any format but PDF throws here, where Aspose.Words saves to many formats.
            if (saveOptions != null && saveOptions.SaveFormat != SaveFormat.Pdf)
                throw new NotSupportedException($"The stand-in saves PDF only, not {saveOptions.SaveFormat}.");
            var setup = (Children.OfType<Section>().FirstOrDefault() ?? new Section()).PageSetup;
            var lines = GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>()
                .SelectMany(p => p.GetText().TrimEnd('\r').Split('\v', '\r'));
            // Only the paragraphs' text is written, where Aspose.Words renders the laid-out
            // document with its formatting.
            TextPdfWriter.Write(fileName, lines, (float)setup.PageWidth, (float)setup.PageHeight);
        }

        /// <summary>Removes unused styles and lists; the plain model holds none.</summary>
        public void Cleanup() { }
    }
}

namespace Aspose.Words.Loading
{
    public class DocumentLoadingArgs
    {
        internal DocumentLoadingArgs(double estimatedProgress) { EstimatedProgress = estimatedProgress; }
        public double EstimatedProgress { get; }
    }

    public interface IDocumentLoadingCallback
    {
        void Notify(DocumentLoadingArgs args);
    }

    public partial class LoadOptions
    {
        public string Password { get; set; }
        public IDocumentLoadingCallback ProgressCallback { get; set; }
    }

    public class TxtLoadOptions : LoadOptions
    {
        public bool AutoNumberingDetection { get; set; } = true;
    }

    public class HtmlLoadOptions : LoadOptions
    {
        public bool SupportVml { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public class PageSavingArgs
    {
        internal PageSavingArgs(int pageIndex) { PageIndex = pageIndex; }
        public int PageIndex { get; }
    }

    public interface IPageSavingCallback
    {
        void PageSaving(PageSavingArgs args);
    }

    public abstract class SaveOptions
    {
        public SaveFormat SaveFormat { get; set; }
    }

    public class PdfSaveOptions : SaveOptions
    {
        public PdfSaveOptions() { SaveFormat = SaveFormat.Pdf; }
        public bool UpdateFields { get; set; } = true;
    }
}

namespace Aspose.Words.Tables
{
    public enum AutoFitBehavior { AutoFitToContents, AutoFitToWindow, FixedColumnWidths }

    public class PreferredWidth
    {
        private PreferredWidth(double percent) { Value = percent; }
        public double Value { get; }
        public static PreferredWidth FromPercent(double percent) => new PreferredWidth(percent);
    }

    public partial class Table
    {
        public PreferredWidth PreferredWidth { get; set; }
        public bool AllowAutoFit { get; set; }
        public AutoFitBehavior AutoFitBehavior { get; private set; }
        /// <summary>
        /// This only records the behaviour, where Aspose.Words also resizes the table's columns.
        /// </summary>
        public void AutoFit(AutoFitBehavior behavior) => AutoFitBehavior = behavior;
    }
}

namespace Aspose.Words.Drawing
{
    public class ImageSize
    {
        internal ImageSize(double widthPoints, double heightPoints) { WidthPoints = widthPoints; HeightPoints = heightPoints; }
        public double WidthPoints { get; }
        public double HeightPoints { get; }
    }

    public class ImageData
    {
        public ImageSize ImageSize { get; internal set; } = new ImageSize(0, 0);
    }

    public partial class Shape
    {
        /// <summary>The plain model reads no picture data, so no shape holds an image.</summary>
        public bool HasImage => false;
        public bool IsInline { get; set; } = true;
        public ImageData ImageData { get; } = new ImageData();
        public double Width { get; set; }
        public double Height { get; set; }
        public bool AspectRatioLocked { get; set; }
    }
}
