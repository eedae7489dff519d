// Stand-in for Aspose.Cells' drawing shapes and document properties (see Workbook.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using AsposeStandIn;

namespace Aspose.Cells.Drawing
{
    public class CellsColor
    {
        public Color Color { get; internal set; } = Color.Empty;
    }

    public class SolidFill
    {
        public Color Color { get; internal set; } = Color.Empty;
        public CellsColor CellsColor { get; } = new CellsColor();
    }

    public class FillFormat
    {
        /// <summary>0 for an opaque fill up to 1 for a fully transparent one.</summary>
        public double Transparency { get; internal set; }
        public SolidFill SolidFill { get; } = new SolidFill();
    }

    public class Shape
    {
        private static readonly XNamespace Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        private static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";

        internal Shape(XElement element)
        {
            var props = element.Descendants(Xdr + "cNvPr").FirstOrDefault();
            IsHidden = (string)props?.Attribute("hidden") == "1" || (string)props?.Attribute("hidden") == "true";
            // Only an srgbClr solid fill is read: a scheme or theme colour leaves the fill colour
            // empty here, where Aspose.Cells gives the resolved colour.
            var fill = element.Element(Xdr + "spPr")?.Element(A + "solidFill")?.Element(A + "srgbClr");
            if (fill != null)
            {
                var color = OoxmlPackage.ParseColor((string)fill.Attribute("val"));
                Fill.SolidFill.Color = color;
                Fill.SolidFill.CellsColor.Color = color;
                var alpha = (string)fill.Element(A + "alpha")?.Attribute("val");
                Fill.Transparency = alpha == null ? 0 : 1 - int.Parse(alpha) / 100000.0;
            }
            var body = element.Element(Xdr + "txBody");
            if (body != null)
            {
                Text = string.Join("\n", body.Elements(A + "p").Select(p => string.Concat(p.Descendants(A + "t").Select(t => t.Value))));
                Font.Color = OoxmlPackage.ParseColor((string)body.Descendants(A + "rPr").Elements(A + "solidFill").Elements(A + "srgbClr").FirstOrDefault()?.Attribute("val"));
            }
        }

        public string Text { get; } = string.Empty;
        public bool IsHidden { get; }
        public FillFormat Fill { get; } = new FillFormat();
        public Font Font { get; } = new Font();

        internal static Shape Create(XElement element) =>
            element.Name == Xdr + "grpSp" ? new GroupShape(element) : new Shape(element);

        internal static bool IsShape(XElement element) => element.Name == Xdr + "sp" || element.Name == Xdr + "grpSp";
    }

    public class GroupShape : Shape
    {
        private readonly Shape[] _shapes;

        internal GroupShape(XElement element) : base(element)
        {
            _shapes = element.Elements().Where(IsShape).Select(Create).ToArray();
        }

        public Shape[] GetGroupedShapes() => _shapes;
        public Shape this[int index] => _shapes[index];
    }

    public class ShapeCollection : IEnumerable<Shape>
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        internal ShapeCollection(IEnumerable<XDocument> drawings)
        {
            foreach (var drawing in drawings)
                foreach (var anchor in drawing.Root.Elements())
                    _shapes.AddRange(anchor.Elements().Where(Shape.IsShape).Select(Shape.Create));
        }

        public int Count => _shapes.Count;
        public IEnumerator<Shape> GetEnumerator() => _shapes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Cells.Properties
{
    public enum PropertyType { Boolean, DateTime, Double, Number, String, Blob }

    public class DocumentProperty
    {
        internal DocumentProperty(string name, object value)
        {
            Name = name;
            Value = value;
            Type = value is bool ? PropertyType.Boolean
                : value is DateTime ? PropertyType.DateTime
                : value is int ? PropertyType.Number
                : value is double ? PropertyType.Double
                : value is byte[] ? PropertyType.Blob
                : PropertyType.String;
        }

        public string Name { get; }
        public object Value { get; }
        public PropertyType Type { get; }
        public DateTime ToDateTime() => (DateTime)Value;
        public bool ToBool() => (bool)Value;
        public override string ToString() => Convert.ToString(Value);
    }

    public abstract class DocumentPropertyCollection : IEnumerable<DocumentProperty>
    {
        protected readonly List<DocumentProperty> Items = new List<DocumentProperty>();
        public int Count => Items.Count;
        public IEnumerator<DocumentProperty> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The built-in properties the package's docProps parts hold; absent ones are left out.</summary>
    public class BuiltInDocumentPropertyCollection : DocumentPropertyCollection
    {
        internal BuiltInDocumentPropertyCollection(OoxmlPackage package)
        {
            AddText("Title", package.Core("title"));
            AddText("Subject", package.Core("subject"));
            AddText("Author", package.Core("creator"));
            AddText("Keywords", package.Core("keywords"));
            AddText("Comments", package.Core("description"));
            AddText("Category", package.Core("category"));
            AddText("LastSavedBy", package.Core("lastModifiedBy"));
            AddText("NameOfApplication", package.App("Application"));
            AddText("Company", package.App("Company"));
            AddText("Manager", package.App("Manager"));
            AddDate("CreatedTime", package.CoreDate("created"));
            AddDate("LastSavedTime", package.CoreDate("modified"));
            AddDate("LastPrinted", package.CoreDate("lastPrinted"));
        }

        private void AddText(string name, string value)
        {
            if (value != null) Items.Add(new DocumentProperty(name, value));
        }

        private void AddDate(string name, DateTime value)
        {
            if (value != DateTime.MinValue) Items.Add(new DocumentProperty(name, value));
        }
    }

    public class CustomDocumentPropertyCollection : DocumentPropertyCollection
    {
        internal CustomDocumentPropertyCollection(OoxmlPackage package)
        {
            foreach (var p in package.CustomProperties())
                Items.Add(new DocumentProperty(p.Key, p.Value));
        }
    }
}
