// Stand-in for Aspose.Slides (added for 044 Production.Imaging): opening a presentation file (with
// a password option), a new presentation (one blank slide), the slide size, cloning and removing
// slides, adding a text box to a slide, the notes text frame, and saving to PDF. Saving to PDF is
// the plain renderer of the stand-ins: one page of the slide size per slide, with the text of its
// shapes (and, with the notes layout, its notes below); the progress callback is told after each
// slide. An encrypted presentation can't be decrypted here: every password is refused.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AsposeStandIn;
using Aspose.Slides.Export;

namespace Aspose.Slides
{
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

    public enum SlideSizeScaleType { DoNotScale, EnsureFit, Maximize }
    public enum BackgroundType { NotDefined, Themed, OwnBackground }
    public enum ShapeType { Rectangle, Ellipse, Line }
    public enum TextAutofitType { None, Normal, Shape }
    public enum TextAlignment { Left, Center, Right, Justify, NotDefined }

    public interface IProgressCallback
    {
        void Reporting(double progressValue);
    }

    public class LoadOptions
    {
        public string Password { get; set; }
    }

    public partial class License
    {
        /// <summary>A licence stream is not accepted (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(Stream stream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public interface ISlideSize
    {
        SizeF Size { get; }
        void SetSize(float width, float height, SlideSizeScaleType scaleType);
    }

    internal class SlideSize : ISlideSize
    {
        public SizeF Size { get; private set; } = new SizeF(720, 540);
        /// <summary>
        /// The scale type is ignored here: only the size changes, while Aspose.Slides rescales the
        /// shapes for EnsureFit and Maximize.
        /// </summary>
        public void SetSize(float width, float height, SlideSizeScaleType scaleType) => Size = new SizeF(width, height);
    }

    public interface ILineFormat { IFillFormat FillFormat { get; } }
    public interface ITextFrameFormat { TextAutofitType AutofitType { get; set; } }
    public interface IParagraphFormat
    {
        TextAlignment Alignment { get; set; }
        IPortionFormat DefaultPortionFormat { get; }
    }

    public partial interface IParagraph
    {
        string Text { get; }
        IParagraphFormat ParagraphFormat { get; }
        /// <summary>The paragraph's box; layout is not computed, so it is estimated from the text (18 pt lines).</summary>
        RectangleF GetRect();
    }

    public partial interface ITextFrame { ITextFrameFormat TextFrameFormat { get; } }

    public partial interface IAutoShape
    {
        ILineFormat LineFormat { get; }
        bool UseBackgroundFill { get; set; }
        ITextFrame AddTextFrame(string text);
    }

    public partial interface IShapeCollection
    {
        IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height);
    }

    public partial interface IBackground { BackgroundType Type { get; set; } }

    public partial interface INotesSlide { ITextFrame NotesTextFrame { get; } }

    public partial interface ISlideCollection
    {
        ISlide AddClone(ISlide sourceSlide);
        void RemoveAt(int index);
    }

    public partial interface IPresentation
    {
        ISlideSize SlideSize { get; }
        void Save(string fname, SaveFormat format, ISaveOptions options);
    }

    public partial class Presentation
    {
        private readonly SlideSize _slideSize = new SlideSize();

        /// <summary>A new presentation holding one blank slide.</summary>
        public Presentation()
        {
            Slides = new SlideCollection(new List<ISlide> { Slide.Blank(1) });
        }

        public Presentation(string file) : this(file, new LoadOptions()) { }

        public Presentation(string file, LoadOptions loadOptions) : this(Open(file))
        {
            var package = new OoxmlPackage(new MemoryStream(File.ReadAllBytes(file)));
            var size = package.Xml(package.MainPart).Root.Element(P + "sldSz");
            if (size != null)
                _slideSize.SetSize(Emu(size, "cx"), Emu(size, "cy"), SlideSizeScaleType.DoNotScale);
        }

        private static float Emu(XElement e, string name) => long.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture) / 12700f;

        private static Stream Open(string file)
        {
            var bytes = File.ReadAllBytes(file);
            if (new FormatSniff(new MemoryStream(bytes)).HasOleStream("EncryptedPackage"))
                throw new InvalidPasswordException("Invalid password.");
            return new MemoryStream(bytes);
        }

        public ISlideSize SlideSize => _slideSize;

        public void Save(string fname, SaveFormat format, ISaveOptions options)
        {
            // Any format but PDF throws in this stub, unlike Aspose.Slides, which also saves Pptx
            // and Ppt.
            if (format != SaveFormat.Pdf)
                throw new NotSupportedException($"The stand-in saves PDF only, not {format}.");
            var pdf = options as PdfOptions;
            // Only BottomFull adds the notes; BottomTruncated is treated like None here, although
            // Aspose.Slides also prints truncated notes.
            bool notes = (pdf?.SlidesLayoutOptions as NotesCommentsLayoutingOptions)?.NotesPosition == NotesPositions.BottomFull;
            var pages = new List<List<string>>();
            var slides = Slides.Where(s => !s.Hidden || pdf?.ShowHiddenSlides == true).ToList();
            for (int i = 0; i < slides.Count; i++)
            {
                var lines = slides[i].Shapes.OfType<IAutoShape>().Where(s => s.TextFrame != null)
                    .SelectMany(s => s.TextFrame.Text.Split('\r')).ToList();
                var notesFrame = slides[i].NotesSlideManager.NotesSlide?.NotesTextFrame;
                if (notes && notesFrame != null)
                {
                    lines.Add(string.Empty);
                    lines.AddRange(notesFrame.Text.Split('\r'));
                }
                pages.Add(lines);
                pdf?.ProgressCallback?.Reporting((i + 1) * 100.0 / slides.Count);
            }
            TextPdfWriter.WritePages(fname, pages, _slideSize.Size.Width, _slideSize.Size.Height);
        }
    }

    internal partial class SlideCollection
    {
        public ISlide AddClone(ISlide sourceSlide)
        {
            // The clone shares the source's notes collection instead of copying it.
            var clone = new Slide((Slide)sourceSlide, _slides.Count + 1);
            _slides.Add(clone);
            return clone;
        }

        public void RemoveAt(int index) => _slides.RemoveAt(index);
    }

    internal partial class ShapeCollection
    {
        public IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height)
        {
            var shape = new AutoShape(new XElement(Presentation.P + "sp")) { Bounds = new RectangleF(x, y, width, height) };
            _shapes.Add(shape);
            return shape;
        }
    }

    internal partial class Slide
    {
        private Slide(IShapeCollection shapes, int number, IShapeCollection notesShapes, IFillFormat fill)
        {
            Shapes = shapes;
            SlideNumber = number;
            _notesShapes = notesShapes;
            FillFormat = fill;
        }

        /// <summary>A copy of the slide: its shapes and notes, at the given number.</summary>
        internal Slide(Slide source, int number)
            : this(new ShapeCollection(source.Shapes.ToList()), number, source._notesShapes, new FillFormat())
        {
            Hidden = source.Hidden;
            Type = source.Type;
        }

        internal static Slide Blank(int number) => new Slide(new ShapeCollection(new List<IShape>()), number, null, new FillFormat());

        public BackgroundType Type { get; set; } = BackgroundType.Themed;

        /// <summary>The notes placeholder's text (the body placeholder of the notes slide).</summary>
        public ITextFrame NotesTextFrame => _notesShapes?.OfType<AutoShape>()
            .FirstOrDefault(s => s.PlaceholderType == "body" && s.TextFrame != null)?.TextFrame;
    }

    internal class LineFormat : ILineFormat { public IFillFormat FillFormat { get; } = new FillFormat(); }
    internal class TextFrameFormat : ITextFrameFormat { public TextAutofitType AutofitType { get; set; } }
    internal class ParagraphFormat : IParagraphFormat, IPortionFormat
    {
        public TextAlignment Alignment { get; set; } = TextAlignment.NotDefined;
        public IPortionFormat DefaultPortionFormat => this;
        public IFillFormat FillFormat { get; } = new FillFormat();
    }

    internal partial class AutoShape
    {
        internal string PlaceholderType { get; }
        internal RectangleF Bounds { get; set; }
        public ILineFormat LineFormat { get; } = new LineFormat();
        public bool UseBackgroundFill { get; set; }

        public ITextFrame AddTextFrame(string text)
        {
            var body = new XElement(Presentation.P + "txBody",
                (text ?? string.Empty).Replace("\r\n", "\n").TrimEnd('\n').Split('\n')
                    .Select(l => new XElement(Presentation.A + "p", new XElement(Presentation.A + "r", new XElement(Presentation.A + "t", l)))));
            TextFrame = new TextFrame(body);
            return TextFrame;
        }
    }

    internal partial class TextFrame
    {
        public ITextFrameFormat TextFrameFormat { get; } = new TextFrameFormat();
    }

    internal partial class Paragraph
    {
        public string Text => string.Concat(Portions.Select(p => p.Text));
        public IParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        public RectangleF GetRect() => new RectangleF(0, 0, Text.Length * 9f, 21.6f);
    }
}

namespace Aspose.Slides.Export
{
    public enum NotesPositions { None, BottomFull, BottomTruncated }

    public interface ISaveOptions { }
    public interface ISlidesLayoutOptions { }

    public class NotesCommentsLayoutingOptions : ISlidesLayoutOptions
    {
        public NotesPositions NotesPosition { get; set; }
    }

    public class PdfOptions : ISaveOptions
    {
        public bool ShowHiddenSlides { get; set; }
        public IProgressCallback ProgressCallback { get; set; }
        public ISlidesLayoutOptions SlidesLayoutOptions { get; set; }
    }
}
