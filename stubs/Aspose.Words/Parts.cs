// Stand-in for Aspose.Words' shapes, tables, fields and document properties (see Document.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using AsposeStandIn;

namespace Aspose.Words.Drawing
{
    public class Fill
    {
        public Color ForeColor { get; set; } = Color.Empty;
        public double Opacity { get; set; } = 1.0;
    }

    public partial class Shape : CompositeNode
    {
        public override NodeType NodeType => NodeType.Shape;
        public bool Filled { get; set; }
        public Fill Fill { get; } = new Fill();
    }
}

namespace Aspose.Words.Tables
{
    public class Shading
    {
        public Color BackgroundPatternColor { get; set; } = Color.Empty;
    }

    public class CellFormat
    {
        public Shading Shading { get; } = new Shading();
    }

    public partial class Table : CompositeNode
    {
        public override NodeType NodeType => NodeType.Table;
    }

    public class Row : CompositeNode
    {
        public override NodeType NodeType => NodeType.Row;
    }

    public class Cell : CompositeNode
    {
        public override NodeType NodeType => NodeType.Cell;
        public CellFormat CellFormat { get; } = new CellFormat();
    }
}

namespace Aspose.Words.Fields
{
    public class Field
    {
        internal Field(string type, string result, Node anchor)
        {
            Type = type;
            Result = result;
            Anchor = anchor;
        }

        internal string Type { get; }
        internal Node Anchor { get; }
        /// <summary>
        /// Only UpdateFields in this stub sets this, while in Aspose.Words callers can set a
        /// field's result too.
        /// </summary>
        public string Result { get; internal set; }
    }
}

namespace Aspose.Words.Properties
{
    public enum PropertyType { Boolean, DateTime, Double, Number, String, StringArray, ByteArray, Object, Other }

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
                : value is string ? PropertyType.String
                : value is string[] ? PropertyType.StringArray
                : PropertyType.Object;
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
        public DocumentProperty this[string name] => Items.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public IEnumerator<DocumentProperty> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The built-in properties the package's docProps parts hold; absent ones are left out.</summary>
    public class BuiltInDocumentProperties : DocumentPropertyCollection
    {
        internal BuiltInDocumentProperties(OoxmlPackage package)
        {
            AddText("Title", package.Core("title"));
            AddText("Subject", package.Core("subject"));
            AddText("Author", package.Core("creator"));
            AddText("Keywords", package.Core("keywords"));
            AddText("Comments", package.Core("description"));
            AddText("Category", package.Core("category"));
            AddText("LastSavedBy", package.Core("lastModifiedBy"));
            AddText("Template", package.App("Template"));
            AddText("NameOfApplication", package.App("Application"));
            AddText("Company", package.App("Company"));
            AddText("Manager", package.App("Manager"));
            int revision;
            if (int.TryParse(package.Core("revision"), out revision))
                Items.Add(new DocumentProperty("RevisionNumber", revision));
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

    public class CustomDocumentProperties : DocumentPropertyCollection
    {
        internal CustomDocumentProperties(OoxmlPackage package)
        {
            foreach (var p in package.CustomProperties())
                Items.Add(new DocumentProperty(p.Key, p.Value));
        }
    }
}
