// Stand-in for Aspose.Cells' workbook model, as the metadata reader (011) and the hidden text
// extractor (018) call it. An .xlsx package is read plainly: sheets with their visibility, cells
// with shared strings and the number format, font colour and fill of their style, hidden rows and
// columns, text shapes of the sheet's drawing, comments, revisions and document properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AsposeStandIn;
using Aspose.Cells.Drawing;
using Aspose.Cells.Properties;

namespace Aspose.Cells
{
    public partial class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }

    public enum MemorySetting { Normal, MemoryPreference }

    public enum VisibilityType { Visible, Hidden, VeryHidden }

    public class InterruptMonitor
    {
        internal volatile bool Interrupted;
        public void Interrupt() { Interrupted = true; }
    }

    public partial class LoadOptions
    {
        public MemorySetting MemorySetting { get; set; }
        public bool ParsingFormulaOnOpen { get; set; } = true;
        public InterruptMonitor InterruptMonitor { get; set; }
    }

    public partial class Workbook : IDisposable
    {
        internal static readonly XNamespace S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        public Workbook(Stream stream) : this(stream, new LoadOptions())
        {
        }

        public Workbook(Stream stream, LoadOptions options)
        {
            // Only an OOXML package is read here; Aspose.Cells also opens .xls, .xlsb and other
            // formats through this constructor.
            var package = new OoxmlPackage(stream);
            var main = package.MainPart ?? throw new InvalidDataException("The package holds no workbook part.");
            var workbook = package.Xml(main);
            var rels = package.Relationships(main);
            var styles = new StyleTable(package.RelatedByType(main, "/styles").Select(package.Xml).FirstOrDefault());
            var sharedStrings = (package.RelatedByType(main, "/sharedStrings").Select(package.Xml).FirstOrDefault()?.Root.Elements(S + "si")
                ?? Enumerable.Empty<XElement>()).Select(si => string.Concat(si.Descendants(S + "t").Select(t => t.Value))).ToList();

            var sheets = new List<Worksheet>();
            foreach (var sheet in workbook.Root.Element(S + "sheets").Elements(S + "sheet"))
            {
                if (options?.InterruptMonitor?.Interrupted == true)
                    throw new OperationCanceledException("Loading was interrupted.");
                var part = rels[(string)sheet.Attribute(OoxmlPackage.Rel + "id")];
                var state = (string)sheet.Attribute("state");
                sheets.Add(new Worksheet(package, part, (string)sheet.Attribute("name"),
                    state == "hidden" ? VisibilityType.Hidden : state == "veryHidden" ? VisibilityType.VeryHidden : VisibilityType.Visible,
                    styles, sharedStrings));
            }

            Worksheets = new WorksheetCollection(sheets, new BuiltInDocumentPropertyCollection(package), new CustomDocumentPropertyCollection(package));
            HasRevisions = package.PartNames.Any(n => n.StartsWith("/xl/revisions/", StringComparison.OrdinalIgnoreCase));
        }

        public WorksheetCollection Worksheets { get; }

        public bool HasRevisions { get; }

        /// <summary>
        /// Frees nothing, unlike the library's Workbook, which releases what the load held.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _sheets;

        internal WorksheetCollection(List<Worksheet> sheets, BuiltInDocumentPropertyCollection builtIn, CustomDocumentPropertyCollection custom)
        {
            _sheets = sheets;
            BuiltInDocumentProperties = builtIn;
            CustomDocumentProperties = custom;
        }

        public int Count => _sheets.Count;
        public Worksheet this[int index] => _sheets[index];
        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties { get; }
        public CustomDocumentPropertyCollection CustomDocumentProperties { get; }
        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CommentCollection
    {
        internal CommentCollection(int count) { Count = count; }
        public int Count { get; }
    }

    public partial class Worksheet
    {
        internal Worksheet(OoxmlPackage package, string part, string name, VisibilityType visibility, StyleTable styles, List<string> sharedStrings)
        {
            Name = name;
            VisibilityType = visibility;
            var xml = package.Xml(part);
            Cells = new Cells(xml, styles, sharedStrings);
            Comments = new CommentCollection(package.RelatedByType(part, "/comments")
                .Select(package.Xml).Where(x => x != null)
                .Sum(x => x.Descendants(Workbook.S + "comment").Count()));
            Shapes = new ShapeCollection(package.RelatedByType(part, "/drawing").Select(package.Xml).Where(x => x != null));
        }

        public string Name { get; }
        public VisibilityType VisibilityType { get; }
        public bool IsVisible => VisibilityType == VisibilityType.Visible;
        public Cells Cells { get; }
        public CommentCollection Comments { get; }
        public ShapeCollection Shapes { get; }
    }

    public class Row
    {
        public bool IsHidden { get; internal set; }
    }

    public class RowCollection
    {
        internal readonly Dictionary<int, Row> Rows = new Dictionary<int, Row>();
        public Row this[int index]
        {
            get
            {
                Row row;
                if (!Rows.TryGetValue(index, out row)) Rows[index] = row = new Row();
                return row;
            }
        }
    }

    public class Column
    {
        internal Column(int index) { Index = index; }
        public int Index { get; }
        public bool IsHidden { get; internal set; }
    }

    public class ColumnCollection : IEnumerable<Column>
    {
        internal readonly SortedDictionary<int, Column> Columns = new SortedDictionary<int, Column>();
        public Column this[int index]
        {
            get
            {
                Column column;
                if (!Columns.TryGetValue(index, out column)) Columns[index] = column = new Column(index);
                return column;
            }
        }
        public IEnumerator<Column> GetEnumerator() => Columns.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Cells : IEnumerable<Cell>
    {
        private readonly List<Cell> _cells = new List<Cell>();

        internal Cells(XDocument sheet, StyleTable styles, List<string> sharedStrings)
        {
            var S = Workbook.S;
            var cols = sheet.Root.Element(S + "cols");
            if (cols != null)
            {
                foreach (var col in cols.Elements(S + "col"))
                {
                    int min = (int)col.Attribute("min") - 1, max = (int)col.Attribute("max") - 1;
                    bool hidden = IsTrue((string)col.Attribute("hidden"));
                    for (int i = min; i <= max && i < 16384; i++)
                        Columns[i].IsHidden = hidden;
                }
            }

            var data = sheet.Root.Element(S + "sheetData");
            foreach (var row in data?.Elements(S + "row") ?? Enumerable.Empty<XElement>())
            {
                int rowIndex = (int)row.Attribute("r") - 1;
                if (IsTrue((string)row.Attribute("hidden")))
                    Rows[rowIndex].IsHidden = true;
                int nextColumn = 0;
                foreach (var c in row.Elements(S + "c"))
                {
                    var reference = (string)c.Attribute("r");
                    int column = reference != null ? ColumnOf(reference) : nextColumn;
                    nextColumn = column + 1;
                    var styleIndex = (int?)c.Attribute("s") ?? 0;
                    var cell = new Cell(rowIndex, column, ReadValue(c, sharedStrings), styles.Get(styleIndex));
                    _cells.Add(cell);
                    if (cell.Value != null)
                    {
                        MaxDataRow = Math.Max(MaxDataRow, rowIndex);
                        MaxDataColumn = Math.Max(MaxDataColumn, column);
                    }
                }
            }
        }

        private static bool IsTrue(string value) => value == "1" || value == "true";

        private static int ColumnOf(string reference)
        {
            int column = 0;
            foreach (var ch in reference)
            {
                if (!char.IsLetter(ch)) break;
                column = column * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
            }
            return column - 1;
        }

        private static object ReadValue(XElement c, List<string> sharedStrings)
        {
            var S = Workbook.S;
            var type = (string)c.Attribute("t");
            if (type == "inlineStr")
                return string.Concat(c.Descendants(S + "t").Select(t => t.Value));
            var v = c.Element(S + "v")?.Value;
            if (v == null)
                return null;
            switch (type)
            {
                case "s": return sharedStrings[int.Parse(v, CultureInfo.InvariantCulture)];
                case "b": return v == "1";
                case "str": case "e": return v;
                default:
                    double d;
                    return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : v;
            }
        }

        public ColumnCollection Columns { get; } = new ColumnCollection();
        public RowCollection Rows { get; } = new RowCollection();
        public int MaxDataRow { get; } = -1;
        public int MaxDataColumn { get; } = -1;
        public IEnumerator<Cell> GetEnumerator() => _cells.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Cell
    {
        private readonly StyleData _style;

        internal Cell(int row, int column, object value, StyleData style)
        {
            Row = row;
            Column = column;
            Value = value;
            _style = style;
        }

        public int Row { get; }
        public int Column { get; }
        public object Value { get; }

        /// <summary>A copy of the cell's style: changing it leaves the cell as it is.</summary>
        public Style GetStyle() => new Style(_style);
    }

    public class Font
    {
        public Color Color { get; set; } = Color.Empty;
    }

    public class Style
    {
        internal Style(StyleData data)
        {
            Custom = data.NumberFormat;
            Font.Color = data.FontColor;
            ForegroundColor = data.FillColor;
        }

        /// <summary>The custom number format code, or "" for a built-in format.</summary>
        public string Custom { get; set; }
        public Font Font { get; } = new Font();
        public Color ForegroundColor { get; set; }
    }

    internal class StyleData
    {
        public string NumberFormat = string.Empty;
        public Color FontColor = Color.Empty;
        public Color FillColor = Color.Empty;
    }

    internal class StyleTable
    {
        private readonly List<StyleData> _xfs = new List<StyleData>();

        public StyleTable(XDocument styles)
        {
            if (styles == null)
                return;
            var S = Workbook.S;
            var root = styles.Root;
            var formats = (root.Element(S + "numFmts")?.Elements(S + "numFmt") ?? Enumerable.Empty<XElement>())
                .ToDictionary(f => (int)f.Attribute("numFmtId"), f => (string)f.Attribute("formatCode"));
            // Only an rgb attribute is read, so a theme or indexed font colour comes out empty
            // here, while Aspose.Cells gives the resolved colour.
            var fonts = (root.Element(S + "fonts")?.Elements(S + "font") ?? Enumerable.Empty<XElement>())
                .Select(f => OoxmlPackage.ParseColor((string)f.Element(S + "color")?.Attribute("rgb"))).ToList();
            var fills = (root.Element(S + "fills")?.Elements(S + "fill") ?? Enumerable.Empty<XElement>())
                .Select(f => f.Element(S + "patternFill"))
                .Select(p => (string)p?.Attribute("patternType") == "solid" ? OoxmlPackage.ParseColor((string)p.Element(S + "fgColor")?.Attribute("rgb")) : Color.Empty).ToList();
            foreach (var xf in root.Element(S + "cellXfs")?.Elements(S + "xf") ?? Enumerable.Empty<XElement>())
            {
                var data = new StyleData();
                string code;
                if (formats.TryGetValue((int?)xf.Attribute("numFmtId") ?? 0, out code)) data.NumberFormat = code;
                var fontId = (int?)xf.Attribute("fontId") ?? 0;
                if (fontId < fonts.Count) data.FontColor = fonts[fontId];
                var fillId = (int?)xf.Attribute("fillId") ?? 0;
                if (fillId < fills.Count) data.FillColor = fills[fillId];
                _xfs.Add(data);
            }
        }

        public StyleData Get(int index) => index < _xfs.Count ? _xfs[index] : new StyleData();
    }
}

namespace Aspose.Cells.Rendering
{
    /// <summary>Callers name this namespace in a using line; the stand-in renders nothing.</summary>
    public class ImageOrPrintOptions
    {
    }
}
