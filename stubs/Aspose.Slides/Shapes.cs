// Stand-in for Aspose.Slides' shapes, fills and text (see Presentation.cs): DrawingML read plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using AsposeStandIn;

namespace Aspose.Slides
{
    internal static class Drawing
    {
        private static readonly XNamespace P = Presentation.P;
        private static readonly XNamespace A = Presentation.A;

        public static List<IShape> Shapes(XElement tree, GroupShape parent)
        {
            var result = new List<IShape>();
            if (tree == null)
                return result;
            foreach (var el in tree.Elements())
            {
                ShapeBase shape = null;
                if (el.Name == P + "sp") shape = new AutoShape(el);
                else if (el.Name == P + "grpSp") shape = new GroupShape(el);
                else if (el.Name == P + "pic") shape = new PictureFrame(el);
                else if (el.Name == P + "cxnSp") shape = new Connector(el);
                else if (el.Name == P + "graphicFrame")
                {
                    var tbl = el.Descendants(A + "tbl").FirstOrDefault();
                    shape = tbl != null ? (ShapeBase)new Table(el, tbl) : new Charts.Chart(el);
                }
                if (shape == null)
                    continue;
                shape.ParentGroup = parent;
                if (shape is GroupShape group)
                    group.Children = Shapes(el, group);
                result.Add(shape);
            }
            return result;
        }

        /// <summary>The fill an element's first solidFill/gradFill/noFill child gives, NotDefined when none.</summary>
        public static IFillFormat Fill(XElement properties)
        {
            var fill = new FillFormat();
            if (properties == null)
                return fill;
            if (properties.Element(A + "noFill") != null) fill.FillType = FillType.NoFill;
            var solid = properties.Element(A + "solidFill");
            if (solid != null)
            {
                fill.FillType = FillType.Solid;
                fill.Solid.Color = ColorOf(solid);
            }
            var gradient = properties.Element(A + "gradFill");
            if (gradient != null)
            {
                fill.FillType = FillType.Gradient;
                fill.Gradient.Stops.AddRange(gradient.Descendants(A + "gs").Select(gs => (IGradientStop)new GradientStop(ColorOf(gs))));
            }
            return fill;
        }

        public static Color ColorOf(XElement parent)
        {
            // Only an sRGB colour is read; a scheme or preset colour gives Color.Empty here, where
            // Aspose.Slides resolves it through the theme.
            var rgb = parent?.Element(A + "srgbClr");
            return rgb == null ? Color.Empty : OoxmlPackage.ParseColor((string)rgb.Attribute("val"));
        }

        public static ITextFrame Text(XElement body) => body == null ? null : new TextFrame(body);
    }

    internal class ColorFormat : IColorFormat { public Color Color { get; set; } = Color.Empty; }
    internal class GradientStop : IGradientStop
    {
        public GradientStop(Color color) { Color = new ColorFormat { Color = color }; }
        public IColorFormat Color { get; }
    }
    internal class GradientFormat : IGradientFormat
    {
        public readonly List<IGradientStop> Stops = new List<IGradientStop>();
        public IList<IGradientStop> GradientStops => Stops;
    }
    internal class FillFormat : IFillFormat
    {
        public readonly ColorFormat Solid = new ColorFormat();
        public readonly GradientFormat Gradient = new GradientFormat();
        public FillType FillType { get; set; } = FillType.NotDefined;
        public IColorFormat SolidFillColor => Solid;
        public IGradientFormat GradientFormat => Gradient;
    }

    internal class Portion : IPortion, IPortionFormat
    {
        public Portion(XElement r)
        {
            Text = r.Element(Presentation.A + "t")?.Value ?? string.Empty;
            FillFormat = Drawing.Fill(r.Element(Presentation.A + "rPr"));
        }
        public string Text { get; }
        public IPortionFormat PortionFormat => this;
        public IFillFormat FillFormat { get; }
    }

    internal partial class Paragraph : IParagraph
    {
        /// <summary>
        /// Only a:r runs become portions; fields and line breaks are dropped in this stub, unlike
        /// Aspose.Slides, which also gives fields as portions.
        /// </summary>
        public Paragraph(XElement p) { Portions = p.Elements(Presentation.A + "r").Select(r => (IPortion)new Portion(r)).ToList(); }
        public IEnumerable<IPortion> Portions { get; }
    }

    internal partial class TextFrame : ITextFrame, IParagraphCollection
    {
        private readonly List<IParagraph> _paragraphs;
        public TextFrame(XElement body)
        {
            _paragraphs = body.Elements(Presentation.A + "p").Select(p => (IParagraph)new Paragraph(p)).ToList();
        }
        public string Text => string.Join("\r", _paragraphs.Select(p => string.Concat(p.Portions.Select(r => r.Text))));
        public IParagraphCollection Paragraphs => this;
        public IEnumerator<IParagraph> GetEnumerator() => _paragraphs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class ShapeStyle : IShapeStyle
    {
        public ShapeStyle(Color color) { FillColor = new ColorFormat { Color = color }; }
        public IColorFormat FillColor { get; }
    }

    internal abstract class ShapeBase : IShape
    {
        protected ShapeBase(XElement el)
        {
            var cNvPr = el.Descendants(Presentation.P + "cNvPr").FirstOrDefault();
            var hidden = (string)cNvPr?.Attribute("hidden");
            Hidden = hidden == "1" || hidden == "true";
        }
        public bool Hidden { get; }
        public bool IsGrouped => ParentGroup != null;
        public IGroupShape ParentGroup { get; set; }
    }

    internal partial class AutoShape : ShapeBase, IAutoShape
    {
        public AutoShape(XElement el) : base(el)
        {
            TextFrame = Drawing.Text(el.Element(Presentation.P + "txBody"));
            PlaceholderType = (string)el.Descendants(Presentation.P + "ph").FirstOrDefault()?.Attribute("type");
            FillFormat = Drawing.Fill(el.Element(Presentation.P + "spPr"));
            var fillRef = el.Element(Presentation.P + "style")?.Element(Presentation.A + "fillRef");
            if (fillRef != null)
                ShapeStyle = new ShapeStyle(Drawing.ColorOf(fillRef));
        }
        public ITextFrame TextFrame { get; private set; }
        public IFillFormat FillFormat { get; }
        public IShapeStyle ShapeStyle { get; }
    }

    internal class GroupShape : ShapeBase, IGroupShape
    {
        public GroupShape(XElement el) : base(el) { }
        public List<IShape> Children { get; set; } = new List<IShape>();
        public IEnumerable<IShape> Shapes => Children;
    }

    internal class PictureFrame : ShapeBase, IPictureFrame { public PictureFrame(XElement el) : base(el) { } }
    internal class Connector : ShapeBase, IConnector { public Connector(XElement el) : base(el) { } }

    internal class TableCell : ICell, ICellFormat
    {
        public TableCell(XElement tc)
        {
            TextFrame = Drawing.Text(tc.Element(Presentation.A + "txBody"));
            FillFormat = Drawing.Fill(tc.Element(Presentation.A + "tcPr"));
        }
        public ICellFormat CellFormat => this;
        public IFillFormat FillFormat { get; }
        public ITextFrame TextFrame { get; }
    }

    internal class TableRow : IRow
    {
        private readonly List<ICell> _cells;
        public TableRow(XElement tr) { _cells = tr.Elements(Presentation.A + "tc").Select(tc => (ICell)new TableCell(tc)).ToList(); }
        public IEnumerator<ICell> GetEnumerator() => _cells.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class Table : ShapeBase, ITable
    {
        public Table(XElement el, XElement tbl) : base(el)
        {
            Rows = tbl.Elements(Presentation.A + "tr").Select(tr => (IRow)new TableRow(tr)).ToList();
        }
        public IEnumerable<IRow> Rows { get; }
    }

    internal class OleObjectFrame : ShapeBase, IOleObjectFrame { public OleObjectFrame(XElement el) : base(el) { } }
}

namespace Aspose.Slides.Charts
{
    public interface IChart : IShape { }

    /// <summary>Any graphic frame that is not a table (chart, diagram, OLE): its content is not read.</summary>
    internal class Chart : ShapeBase, IChart { public Chart(System.Xml.Linq.XElement el) : base(el) { } }
}

namespace Aspose.Slides.SmartArt
{
    public interface ISmartArtShape { IFillFormat FillFormat { get; } }
    public interface ISmartArtNode
    {
        ITextFrame TextFrame { get; }
        IEnumerable<ISmartArtShape> Shapes { get; }
    }
    public interface ISmartArt : IShape { }

    /// <summary>SmartArt diagrams are not read by the stand-in; none is ever created from a file.</summary>
    public class SmartArt : ISmartArt
    {
        private SmartArt() { }
        public bool Hidden => false;
        public bool IsGrouped => false;
        public IGroupShape ParentGroup => null;
        public IEnumerable<ISmartArtNode> AllNodes => Enumerable.Empty<ISmartArtNode>();
    }
}

namespace Aspose.Slides.Export
{
    /// <summary>Callers name this namespace in a using line; the stand-in saves nothing.</summary>
    public enum SaveFormat
    {
        Pptx,
        Pdf,
        Ppt
    }
}
