// Stand-in for Aspose.Pdf's Document, PdfFileInfo and annotations, as the metadata reader (011)
// calls them. The file is read plainly as text: objects written out in the file (not those packed
// in compressed object streams), the trailer's /Info and /Encrypt, the catalog's /Collection, pages
// with their /Annots, and embedded file streams. Encrypted files are not decrypted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Pdf.Annotations;

namespace Aspose.Pdf
{
    public partial class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }

    internal class PdfText
    {
        private static readonly Regex ObjectRex = new Regex(@"(\d+)\s+(\d+)\s+obj\b(.*?)endobj", RegexOptions.Singleline | RegexOptions.Compiled);
        public readonly string Text;
        public readonly Dictionary<int, string> Objects = new Dictionary<int, string>();

        public PdfText(Stream stream)
        {
            // Read from the start, as the library does when a caller hands the same stream over again.
            if (stream.CanSeek)
                stream.Position = 0;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Text = Encoding.GetEncoding(28591).GetString(ms.ToArray());
            foreach (Match m in ObjectRex.Matches(Text))
                Objects[int.Parse(m.Groups[1].Value)] = m.Groups[3].Value;
        }

        public string Object(string reference)
        {
            var m = Regex.Match(reference ?? "", @"^\s*(\d+)\s+\d+\s+R");
            string body;
            return m.Success && Objects.TryGetValue(int.Parse(m.Groups[1].Value), out body) ? body : null;
        }

        /// <summary>The value of /Key in a dictionary text: a reference, name, number, array or string, as written.</summary>
        public static string Entry(string dict, string key)
        {
            var m = Regex.Match(dict ?? "", @"/" + key + @"(?![A-Za-z0-9])\s*(\d+\s+\d+\s+R|\[[^\]]*\]|/[^\s/<>\[\]()]+|\((?:\\.|[^\\)])*\)|<[0-9A-Fa-f\s]*>|[-+.\d]+|true|false)");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>Every /Key value pair of a dictionary whose value is a text string.</summary>
        public static IEnumerable<KeyValuePair<string, string>> Strings(string dict)
        {
            foreach (Match m in Regex.Matches(dict ?? "", @"/([A-Za-z0-9_.#-]+)\s*(\((?:\\.|[^\\)])*\)|<[0-9A-Fa-f\s]*>)"))
                yield return new KeyValuePair<string, string>(m.Groups[1].Value, Decode(m.Groups[2].Value));
        }

        /// <summary>A PDF literal "(...)" or hex "&lt;...&gt;" string as text (UTF-16BE when it starts with a BOM).</summary>
        public static string Decode(string value)
        {
            if (value == null) return null;
            var bytes = new List<byte>();
            if (value.StartsWith("<"))
            {
                var hex = Regex.Replace(value.Trim('<', '>'), @"\s", "");
                if (hex.Length % 2 == 1) hex += "0";
                for (int i = 0; i < hex.Length; i += 2) bytes.Add(Convert.ToByte(hex.Substring(i, 2), 16));
            }
            else if (value.StartsWith("("))
            {
                var s = value.Substring(1, value.Length - 2);
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    if (c != '\\' || i + 1 >= s.Length) { bytes.Add((byte)c); continue; }
                    char e = s[++i];
                    switch (e)
                    {
                        case 'n': bytes.Add(10); break;
                        case 'r': bytes.Add(13); break;
                        case 't': bytes.Add(9); break;
                        case 'b': bytes.Add(8); break;
                        case 'f': bytes.Add(12); break;
                        case '\r': case '\n': break;
                        default:
                            if (e >= '0' && e <= '7')
                            {
                                int n = 0, k = 0;
                                while (k < 3 && i < s.Length && s[i] >= '0' && s[i] <= '7') { n = n * 8 + (s[i] - '0'); i++; k++; }
                                i--;
                                bytes.Add((byte)n);
                            }
                            else bytes.Add((byte)e);
                            break;
                    }
                }
            }
            else return value;
            var data = bytes.ToArray();
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
            return Encoding.GetEncoding(28591).GetString(data);
        }

        public string Trailer
        {
            get
            {
                var m = Regex.Match(Text, @"trailer\s*(<<.*?>>)\s*startxref", RegexOptions.Singleline | RegexOptions.RightToLeft);
                if (m.Success) return m.Groups[1].Value;
                // A cross-reference stream holds the trailer keys in its own dictionary.
                return Objects.Values.LastOrDefault(o => Regex.IsMatch(o, @"/Type\s*/XRef"));
            }
        }
    }

    public class DocumentInfo
    {
        private readonly Dictionary<string, string> _entries;
        internal DocumentInfo(Dictionary<string, string> entries) { _entries = entries; }
        public string this[string key] => _entries.TryGetValue(key, out var v) ? v : null;
    }

    public class EmbeddedFileCollection
    {
        internal EmbeddedFileCollection(int count) { Count = count; }
        public int Count { get; }
    }

    public class AnnotationCollection : IEnumerable<Annotation>
    {
        private readonly List<Annotation> _annotations;
        internal AnnotationCollection(List<Annotation> annotations) { _annotations = annotations; }
        public int Count => _annotations.Count;
        /// <summary>1-based, as in the library.</summary>
        public Annotation this[int index] => _annotations[index - 1];
        public IEnumerator<Annotation> GetEnumerator() => _annotations.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Page
    {
        internal Page(List<Annotation> annotations) { Annotations = new AnnotationCollection(annotations); }
        public AnnotationCollection Annotations { get; }
    }

    public partial class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> _pages;
        internal PageCollection(List<Page> pages) { _pages = pages; }
        public int Count => _pages.Count;
        public IEnumerator<Page> GetEnumerator() => _pages.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Document : IDisposable
    {
        public Document(Stream stream) : this(new PdfText(stream))
        {
        }

        internal Document(PdfText pdf)
        {
            if (!pdf.Text.StartsWith("%PDF-"))
                throw new InvalidDataException("Not a PDF file.");
            var trailer = pdf.Trailer;
            if (PdfText.Entry(trailer, "Encrypt") != null)
                throw new InvalidDataException("The file is encrypted and the stand-in does not decrypt.");

            var info = pdf.Object(PdfText.Entry(trailer, "Info")) ?? PdfText.Entry(trailer, "Info");
            Info = new DocumentInfo(PdfText.Strings(info).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value));
            Catalog = pdf.Object(PdfText.Entry(trailer, "Root"));

            var pages = new List<Page>();
            foreach (var obj in pdf.Objects.OrderBy(o => o.Key).Select(o => o.Value).Where(o => Regex.IsMatch(o, @"/Type\s*/Page(?![s\w])")))
            {
                var annotations = new List<Annotation>();
                var annots = PdfText.Entry(obj, "Annots");
                if (annots != null)
                {
                    var list = annots.StartsWith("[") ? annots : pdf.Object(annots) ?? "";
                    foreach (Match r in Regex.Matches(list, @"\d+\s+\d+\s+R"))
                    {
                        var a = pdf.Object(r.Value);
                        if (a != null) annotations.Add(Annotation.Create(a));
                    }
                }
                pages.Add(new Page(annotations) { Dictionary = obj, Source = pdf });
            }
            Pages = new PageCollection(pages);
            EmbeddedFiles = new EmbeddedFileCollection(pdf.Objects.Values.Count(o => Regex.IsMatch(o, @"/Type\s*/EmbeddedFile\b")));
        }

        internal string Catalog { get; }
        public DocumentInfo Info { get; }
        public PageCollection Pages { get; }
        public EmbeddedFileCollection EmbeddedFiles { get; }
        public void Dispose() { }
    }
}

namespace Aspose.Pdf.Annotations
{
    public enum AnnotationType { Text, FreeText, Link, FileAttachment, Highlight, Underline, StrikeOut, Square, Circle, Line, Ink, Stamp, Popup, Widget, Unknown }

    public class Annotation
    {
        internal Annotation(AnnotationType type, string contents) { AnnotationType = type; Contents = contents; }
        public AnnotationType AnnotationType { get; }
        public string Contents { get; }

        internal static Annotation Create(string dict)
        {
            var subtype = (PdfText.Entry(dict, "Subtype") ?? "/Unknown").TrimStart('/');
            var contents = PdfText.Decode(PdfText.Entry(dict, "Contents"));
            AnnotationType type;
            if (!Enum.TryParse(subtype, out type)) type = AnnotationType.Unknown;
            switch (type)
            {
                case AnnotationType.Text: return new TextAnnotation(contents);
                case AnnotationType.FreeText: return new FreeTextAnnotation(contents);
                default: return new Annotation(type, contents);
            }
        }
    }

    public class TextAnnotation : Annotation { internal TextAnnotation(string contents) : base(AnnotationType.Text, contents) { } }
    public class FreeTextAnnotation : Annotation { internal FreeTextAnnotation(string contents) : base(AnnotationType.FreeText, contents) { } }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo
    {
        private static readonly HashSet<string> StandardKeys = new HashSet<string> { "Title", "Author", "Subject", "Keywords", "Creator", "Producer", "CreationDate", "ModDate", "Trapped" };
        private readonly DocumentInfo _info;

        public PdfFileInfo(Stream stream)
        {
            var pdf = new PdfText(stream);
            IsPdfFile = pdf.Text.StartsWith("%PDF-");
            IsEncrypted = PdfText.Entry(pdf.Trailer, "Encrypt") != null;
            Header = new Dictionary<string, string>();
            if (!IsPdfFile || IsEncrypted)
                return;
            Document = new Document(pdf);
            _info = Document.Info;
            HasCollection = PdfText.Entry(Document.Catalog, "Collection") != null;
            NumberOfPages = Document.Pages.Count;
            foreach (var key in PdfText.Strings(pdf.Object(PdfText.Entry(pdf.Trailer, "Info")) ?? "").Select(p => p.Key).Distinct())
                if (!StandardKeys.Contains(key))
                    Header[key] = _info[key];
        }

        public Document Document { get; }
        public bool IsPdfFile { get; }
        public bool IsEncrypted { get; }
        public bool HasCollection { get; }
        public int NumberOfPages { get; }
        public Dictionary<string, string> Header { get; }
        public string Author => _info?["Author"] ?? string.Empty;
        public string Title => _info?["Title"] ?? string.Empty;
        public string Subject => _info?["Subject"] ?? string.Empty;
        public string Keywords => _info?["Keywords"] ?? string.Empty;
        public string Creator => _info?["Creator"] ?? string.Empty;
        public string Producer => _info?["Producer"] ?? string.Empty;
        public string CreationDate => _info?["CreationDate"];
        public string ModDate => _info?["ModDate"];
    }
}
