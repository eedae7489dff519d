// Stand-in for Aspose.Words' document object model (Document, nodes, builder, fields, properties),
// as the metadata reader (011) and the hidden text extractor (018) call it. A .docx package is read
// into a plain node tree: sections, paragraphs, runs, tables, text boxes and comments. Layout is not
// computed: a page number is 1 plus the page breaks before a node.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AsposeStandIn;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Properties;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public partial class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }

    public enum NodeType { Any, Document, Section, Body, Paragraph, Run, Table, Row, Cell, Shape, Comment, FieldStart }

    public enum NumberStyle { Arabic, UppercaseRoman, LowercaseRoman, UppercaseLetter, LowercaseLetter }

    public partial class PageSetup
    {
        public NumberStyle PageNumberStyle { get; set; }
        public bool RestartPageNumbering { get; set; }
    }

    public abstract class Node
    {
        public abstract NodeType NodeType { get; }
        public CompositeNode ParentNode { get; internal set; }
        public Document Document { get; internal set; }

        public Paragraph ParentParagraph
        {
            get
            {
                for (var n = ParentNode; n != null; n = n.ParentNode)
                    if (n is Paragraph p) return p;
                return null;
            }
        }

        public virtual string GetText() => string.Empty;

        /// <summary>Whether this node ends a page (a page break in a run).</summary>
        internal bool BreaksPage { get; set; }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> _nodes;
        internal NodeCollection(List<Node> nodes) { _nodes = nodes; }
        public int Count => _nodes.Count;
        public Node this[int index] => _nodes[index];
        public IEnumerator<Node> GetEnumerator() => _nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class CompositeNode : Node
    {
        internal readonly List<Node> Children = new List<Node>();

        internal T Add<T>(T node) where T : Node
        {
            node.ParentNode = this;
            node.Document = Document;
            Children.Add(node);
            return node;
        }

        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            var result = new List<Node>();
            Collect(this, nodeType, isDeep, result);
            return new NodeCollection(result);
        }

        private static void Collect(CompositeNode parent, NodeType type, bool deep, List<Node> result)
        {
            foreach (var child in parent.Children)
            {
                if (type == NodeType.Any || child.NodeType == type)
                    result.Add(child);
                if (deep && child is CompositeNode c)
                    Collect(c, type, true, result);
            }
        }

        public override string GetText() => string.Concat(Children.Select(c => c.GetText()));
    }

    public class Section : CompositeNode
    {
        public override NodeType NodeType => NodeType.Section;
        public PageSetup PageSetup { get; } = new PageSetup();
        public Body Body => Children.OfType<Body>().FirstOrDefault();
    }

    public class Body : CompositeNode
    {
        public override NodeType NodeType => NodeType.Body;
    }

    public partial class Paragraph : CompositeNode
    {
        public override NodeType NodeType => NodeType.Paragraph;
        internal bool BreaksPageBefore { get; set; }
        public override string GetText() => base.GetText() + "\r";
    }

    public class Font
    {
        public bool Hidden { get; set; }
        public Color Color { get; set; } = Color.Empty;
        public Color HighlightColor { get; set; } = Color.Empty;
    }

    public class Run : Node
    {
        public override NodeType NodeType => NodeType.Run;
        public string Text { get; set; } = string.Empty;
        public Font Font { get; } = new Font();
        public override string GetText() => Text;
    }

    public class Comment : CompositeNode
    {
        public override NodeType NodeType => NodeType.Comment;
    }

    public partial class Document : CompositeNode
    {
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private static readonly XNamespace Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private static readonly XNamespace Wps = "http://schemas.microsoft.com/office/word/2010/wordprocessingShape";

        internal readonly List<Field> Fields = new List<Field>();

        public override NodeType NodeType => NodeType.Document;

        public Document(Stream stream)
        {
            Document = this;
            var package = new OoxmlPackage(stream);
            var main = package.MainPart ?? throw new InvalidDataException("The package holds no main document part.");
            var xml = package.Xml(main);
            var body = xml.Root.Element(W + "body") ?? throw new InvalidDataException("The document has no body.");

            HasRevisions = xml.Descendants().Any(e => e.Name.Namespace == W &&
                (e.Name.LocalName == "ins" || e.Name.LocalName == "del" || e.Name.LocalName == "moveFrom" || e.Name.LocalName == "moveTo" || e.Name.LocalName == "rPrChange" || e.Name.LocalName == "pPrChange"));

            var background = xml.Root.Element(W + "background");
            if (background != null)
            {
                PageColor = OoxmlPackage.ParseColor((string)background.Attribute(W + "color"));
                BackgroundShape = new Shape();
            }

            var section = Add(new Section());
            var sectionBody = section.Add(new Body());
            foreach (var el in body.Elements())
            {
                if (el.Name == W + "p")
                {
                    ReadParagraph(sectionBody, el);
                    if (el.Element(W + "pPr")?.Element(W + "sectPr") != null)
                    {
                        section = Add(new Section());
                        sectionBody = section.Add(new Body());
                    }
                }
                else if (el.Name == W + "tbl")
                {
                    ReadTable(sectionBody, el);
                }
            }
            if (sectionBody.Children.Count == 0 && Children.Count > 1)
                Children.Remove(section);

            BuiltInDocumentProperties = new BuiltInDocumentProperties(package);
            CustomDocumentProperties = new CustomDocumentProperties(package);
        }

        private void ReadTable(CompositeNode parent, XElement tbl)
        {
            var table = parent.Add(new Table());
            foreach (var tr in tbl.Elements(W + "tr"))
            {
                var row = table.Add(new Row());
                foreach (var tc in tr.Elements(W + "tc"))
                {
                    var cell = row.Add(new Cell());
                    cell.CellFormat.Shading.BackgroundPatternColor = OoxmlPackage.ParseColor((string)tc.Element(W + "tcPr")?.Element(W + "shd")?.Attribute(W + "fill"));
                    ReadBlocks(cell, tc);
                }
            }
        }

        private void ReadBlocks(CompositeNode parent, XElement container)
        {
            foreach (var el in container.Elements())
            {
                if (el.Name == W + "p") ReadParagraph(parent, el);
                else if (el.Name == W + "tbl") ReadTable(parent, el);
                else if (el.Name == W + "sdt") ReadBlocks(parent, el.Element(W + "sdtContent") ?? el);
            }
        }

        private void ReadParagraph(CompositeNode parent, XElement p)
        {
            var paragraph = parent.Add(new Paragraph());
            if (p.Element(W + "pPr")?.Element(W + "pageBreakBefore") != null)
                paragraph.BreaksPageBefore = true;
            ReadInline(paragraph, p);
        }

        private void ReadInline(Paragraph paragraph, XElement container)
        {
            foreach (var el in container.Elements())
            {
                if (el.Name == W + "r")
                    ReadRun(paragraph, el);
                else if (el.Name.Namespace == W && (el.Name.LocalName == "hyperlink" || el.Name.LocalName == "ins" || el.Name.LocalName == "smartTag" || el.Name.LocalName == "fldSimple" || el.Name.LocalName == "moveTo"))
                    ReadInline(paragraph, el);
                else if (el.Name == W + "sdt")
                    ReadInline(paragraph, el.Element(W + "sdtContent") ?? el);
            }
        }

        private void ReadRun(Paragraph paragraph, XElement r)
        {
            var rPr = r.Element(W + "rPr");
            var text = new StringBuilder();
            bool pageBreak = false;
            foreach (var el in r.Elements())
            {
                if (el.Name == W + "t") text.Append(el.Value);
                else if (el.Name == W + "tab") text.Append('\t');
                else if (el.Name == W + "br")
                {
                    if ((string)el.Attribute(W + "type") == "page") pageBreak = true;
                    else text.Append('\v');
                }
                else if (el.Name == W + "commentReference")
                    paragraph.Add(new Comment());
                else if (el.Name == W + "drawing" || el.Name == W + "pict" || el.Name == Mc + "AlternateContent")
                    ReadShapes(paragraph, el);
            }

            if (text.Length > 0 || pageBreak)
            {
                var run = paragraph.Add(new Run { Text = text.ToString() });
                run.BreaksPage = pageBreak;
                if (rPr != null)
                {
                    var vanish = rPr.Element(W + "vanish");
                    run.Font.Hidden = vanish != null && !IsOff((string)vanish.Attribute(W + "val"));
                    run.Font.Color = OoxmlPackage.ParseColor((string)rPr.Element(W + "color")?.Attribute(W + "val"));
                    var highlight = (string)rPr.Element(W + "highlight")?.Attribute(W + "val");
                    if (!string.IsNullOrEmpty(highlight) && highlight != "none")
                        run.Font.HighlightColor = Color.FromName(highlight);
                }
            }
        }

        private static bool IsOff(string val) => val == "0" || val == "false" || val == "off";

        /// <summary>Text boxes: the DrawingML shape of an AlternateContent's Choice (its VML fallback repeats it).</summary>
        private void ReadShapes(Paragraph paragraph, XElement container)
        {
            foreach (var wsp in container.Descendants(Wps + "wsp"))
            {
                if (wsp.Ancestors(Mc + "Fallback").Any())
                    continue;
                var shape = paragraph.Add(new Shape());
                var fill = wsp.Element(Wps + "spPr")?.Element(A + "solidFill")?.Element(A + "srgbClr");
                if (fill != null)
                {
                    shape.Filled = true;
                    shape.Fill.ForeColor = OoxmlPackage.ParseColor((string)fill.Attribute("val"));
                    var alpha = (string)fill.Element(A + "alpha")?.Attribute("val");
                    shape.Fill.Opacity = alpha == null ? 1.0 : int.Parse(alpha) / 100000.0;
                }
                var content = wsp.Element(Wps + "txbx")?.Element(W + "txbxContent");
                if (content != null)
                    ReadBlocks(shape, content);
            }
        }

        public IEnumerable<Section> Sections => Children.OfType<Section>();

        public BuiltInDocumentProperties BuiltInDocumentProperties { get; }

        public CustomDocumentProperties CustomDocumentProperties { get; }

        public bool HasRevisions { get; }

        public Shape BackgroundShape { get; }

        public Color PageColor { get; set; } = Color.Empty;

        /// <summary>No layout engine: pages are counted from explicit breaks when fields update.</summary>
        public void UpdatePageLayout()
        {
        }

        /// <summary>PAGE fields get the page their position falls on: 1 plus the breaks before it.</summary>
        public void UpdateFields()
        {
            var pageOf = new Dictionary<Node, int>();
            int page = 1;
            bool firstSection = true;
            foreach (var section in Sections)
            {
                if (!firstSection) page++;
                firstSection = false;
                Walk(section, ref page, pageOf);
            }
            foreach (var field in Fields)
            {
                int p;
                if (field.Type.Equals("page", StringComparison.OrdinalIgnoreCase) && field.Anchor != null && pageOf.TryGetValue(field.Anchor, out p))
                    field.Result = p.ToString();
            }
        }

        private static void Walk(CompositeNode parent, ref int page, Dictionary<Node, int> pageOf)
        {
            foreach (var child in parent.Children)
            {
                if (child is Paragraph para && para.BreaksPageBefore) page++;
                pageOf[child] = page;
                if (child is CompositeNode c) Walk(c, ref page, pageOf);
                if (child.BreaksPage) page++;
            }
        }
    }

    public class DocumentBuilder
    {
        private readonly Document _document;
        private Node _position;

        public DocumentBuilder(Document document)
        {
            _document = document;
        }

        public Font Font { get; } = new Font();

        public void MoveTo(Node node)
        {
            if (node.Document != _document)
                throw new ArgumentException("The node belongs to another document.");
            _position = node;
        }

        /// <summary>Adds a field at the current position; its result is the given text until fields update.</summary>
        public Field InsertField(string fieldCode, string fieldValue)
        {
            var field = new Field(fieldCode.Trim().Split(' ')[0], fieldValue, _position);
            _document.Fields.Add(field);
            return field;
        }
    }
}
