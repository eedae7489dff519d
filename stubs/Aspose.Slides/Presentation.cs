// Stand-in for Aspose.Slides' presentation model, as the metadata reader (011) and the hidden text
// extractor (018) call it. A .pptx package is read plainly: slides with their hidden flag and solid
// background, auto shapes with fill and text portions (colour per portion), groups, tables, pictures,
// connectors, notes, comment authors and document properties. SmartArt, charts and OLE frames are
// declared for type tests only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AsposeStandIn;

namespace Aspose.Slides
{
    public partial class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }

    public enum FillType { NotDefined = -1, NoFill, Solid, Gradient, Pattern, Picture, Group }

    public interface IColorFormat { Color Color { get; set; } }
    public interface IGradientStop { IColorFormat Color { get; } }
    public interface IGradientFormat { IList<IGradientStop> GradientStops { get; } }
    public interface IFillFormat
    {
        FillType FillType { get; set; }
        IColorFormat SolidFillColor { get; }
        IGradientFormat GradientFormat { get; }
    }
    public interface IPortionFormat { IFillFormat FillFormat { get; } }
    public interface IPortion { string Text { get; } IPortionFormat PortionFormat { get; } }
    public partial interface IParagraph { IEnumerable<IPortion> Portions { get; } }
    public interface IParagraphCollection : IEnumerable<IParagraph> { }
    public partial interface ITextFrame { string Text { get; } IParagraphCollection Paragraphs { get; } }
    public interface IShapeStyle { IColorFormat FillColor { get; } }
    public interface IPresentationComponent { }
    public interface IShape : IPresentationComponent
    {
        bool Hidden { get; }
        bool IsGrouped { get; }
        IGroupShape ParentGroup { get; }
    }
    public partial interface IAutoShape : IShape
    {
        ITextFrame TextFrame { get; }
        IFillFormat FillFormat { get; }
        IShapeStyle ShapeStyle { get; }
    }
    public interface IGroupShape : IShape { IEnumerable<IShape> Shapes { get; } }
    public interface IPictureFrame : IShape { }
    public interface IConnector : IShape { }
    public interface IOleObjectFrame : IShape { }
    public interface ICellFormat { IFillFormat FillFormat { get; } }
    public interface ICell { ICellFormat CellFormat { get; } ITextFrame TextFrame { get; } }
    public interface IRow : IEnumerable<ICell> { }
    public interface ITable : IShape { IEnumerable<IRow> Rows { get; } }
    public partial interface IShapeCollection : IEnumerable<IShape>
    {
        int Count { get; }
        IShape this[int index] { get; }
    }
    public partial interface IBackground { IFillFormat FillFormat { get; } }
    public partial interface INotesSlide { IShapeCollection Shapes { get; } }
    public interface INotesSlideManager { INotesSlide NotesSlide { get; } }
    public interface ISlide
    {
        IShapeCollection Shapes { get; }
        bool Hidden { get; }
        int SlideNumber { get; }
        IBackground Background { get; }
        INotesSlideManager NotesSlideManager { get; }
    }
    public partial interface ISlideCollection : IEnumerable<ISlide>
    {
        int Count { get; }
        ISlide this[int index] { get; }
    }
    public interface ICommentCollection { int Count { get; } }
    public interface ICommentAuthor { ICommentCollection Comments { get; } }
    public interface IDocumentProperties
    {
        string Author { get; }
        string Category { get; }
        string Comments { get; }
        string Company { get; }
        DateTime CreatedTime { get; }
        string Keywords { get; }
        string LastSavedBy { get; }
        DateTime LastSavedTime { get; }
        string Manager { get; }
        string NameOfApplication { get; }
        int RevisionNumber { get; }
        string Subject { get; }
        string Title { get; }
        DateTime LastPrinted { get; }
        string ApplicationTemplate { get; }
        int CountOfCustomProperties { get; }
        string GetCustomPropertyName(int index);
        object this[string name] { get; }
    }
    public partial interface IPresentation : IDisposable
    {
        ISlideCollection Slides { get; }
        IDocumentProperties DocumentProperties { get; }
        IEnumerable<ICommentAuthor> CommentAuthors { get; }
    }

    public partial class Presentation : IPresentation
    {
        internal static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";

        public Presentation(Stream stream)
        {
            // Only an OOXML package is read here, unlike Aspose.Slides, which also opens .ppt and
            // .odp streams. The slide size is not read either, so a presentation opened from a
            // stream keeps the default 720 x 540.
            var package = new OoxmlPackage(stream);
            var main = package.MainPart ?? throw new InvalidDataException("The package holds no presentation part.");
            var presentation = package.Xml(main);
            var rels = package.Relationships(main);
            var slides = new List<ISlide>();
            foreach (var id in presentation.Root.Element(P + "sldIdLst")?.Elements(P + "sldId") ?? Enumerable.Empty<XElement>())
            {
                var part = rels[(string)id.Attribute(OoxmlPackage.Rel + "id")];
                var notes = package.RelatedByType(part, "/notesSlide").Select(package.Xml).FirstOrDefault();
                slides.Add(new Slide(package.Xml(part), slides.Count + 1, notes));
            }
            Slides = new SlideCollection(slides);
            DocumentProperties = new DocumentProperties(package);
            CommentAuthors = package.RelatedByType(main, "/commentAuthors").Select(package.Xml)
                .SelectMany(x => x.Root.Elements(P + "cmAuthor"))
                .Select(a => (ICommentAuthor)new CommentAuthor(package, (string)a.Attribute("id")))
                .ToList();
        }

        public ISlideCollection Slides { get; }
        public IDocumentProperties DocumentProperties { get; }
        public IEnumerable<ICommentAuthor> CommentAuthors { get; }
        /// <summary>
        /// Nothing is held open here, so there is nothing to release.
        /// </summary>
        public void Dispose() { }
    }

    internal class CommentAuthor : ICommentAuthor, ICommentCollection
    {
        public CommentAuthor(OoxmlPackage package, string authorId)
        {
            Count = package.PartNames.Where(n => n.StartsWith("/ppt/comments/", StringComparison.OrdinalIgnoreCase) && !n.Contains("/_rels/"))
                .Select(package.Xml)
                .Sum(x => x.Root.Elements(Presentation.P + "cm").Count(c => (string)c.Attribute("authorId") == authorId));
        }
        public ICommentCollection Comments => this;
        public int Count { get; }
    }

    internal partial class SlideCollection : ISlideCollection
    {
        private readonly List<ISlide> _slides;
        public SlideCollection(List<ISlide> slides) { _slides = slides; }
        public int Count => _slides.Count;
        public ISlide this[int index] => _slides[index];
        public IEnumerator<ISlide> GetEnumerator() => _slides.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal partial class ShapeCollection : IShapeCollection
    {
        private readonly List<IShape> _shapes;
        public ShapeCollection(List<IShape> shapes) { _shapes = shapes; }
        public int Count => _shapes.Count;
        public IShape this[int index] => _shapes[index];
        public IEnumerator<IShape> GetEnumerator() => _shapes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal partial class Slide : ISlide, IBackground, INotesSlideManager, INotesSlide
    {
        private readonly IShapeCollection _notesShapes;

        public Slide(XDocument xml, int number, XDocument notes)
        {
            SlideNumber = number;
            Hidden = (string)xml.Root.Attribute("show") == "0";
            var cSld = xml.Root.Element(Presentation.P + "cSld");
            FillFormat = Drawing.Fill(cSld?.Element(Presentation.P + "bg")?.Element(Presentation.P + "bgPr"));
            Shapes = new ShapeCollection(Drawing.Shapes(cSld?.Element(Presentation.P + "spTree"), null));
            if (notes != null)
                _notesShapes = new ShapeCollection(Drawing.Shapes(notes.Root.Element(Presentation.P + "cSld")?.Element(Presentation.P + "spTree"), null));
        }

        public IShapeCollection Shapes { get; }
        public bool Hidden { get; }
        public int SlideNumber { get; }
        public IBackground Background => this;
        public IFillFormat FillFormat { get; }
        public INotesSlideManager NotesSlideManager => this;
        public INotesSlide NotesSlide => _notesShapes == null ? null : this;
        IShapeCollection INotesSlide.Shapes => _notesShapes;
    }

    internal class DocumentProperties : IDocumentProperties
    {
        private readonly OoxmlPackage _package;
        private readonly List<KeyValuePair<string, object>> _custom;

        public DocumentProperties(OoxmlPackage package)
        {
            _package = package;
            _custom = package.CustomProperties();
        }

        public string Author => _package.Core("creator") ?? string.Empty;
        public string Category => _package.Core("category") ?? string.Empty;
        public string Comments => _package.Core("description") ?? string.Empty;
        public string Company => _package.App("Company") ?? string.Empty;
        public DateTime CreatedTime => _package.CoreDate("created");
        public string Keywords => _package.Core("keywords") ?? string.Empty;
        public string LastSavedBy => _package.Core("lastModifiedBy") ?? string.Empty;
        public DateTime LastSavedTime => _package.CoreDate("modified");
        public string Manager => _package.App("Manager") ?? string.Empty;
        public string NameOfApplication => _package.App("Application") ?? string.Empty;
        public int RevisionNumber => int.TryParse(_package.Core("revision"), out var r) ? r : 0;
        public string Subject => _package.Core("subject") ?? string.Empty;
        public string Title => _package.Core("title") ?? string.Empty;
        public DateTime LastPrinted => _package.CoreDate("lastPrinted");
        public string ApplicationTemplate => _package.App("Template") ?? string.Empty;
        public int CountOfCustomProperties => _custom.Count;
        public string GetCustomPropertyName(int index) => _custom[index].Key;
        public object this[string name] => _custom.First(p => p.Key == name).Value;
    }
}
