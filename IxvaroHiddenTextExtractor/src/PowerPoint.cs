/*
 * Reads hidden text from presentations opened from a file path or a byte buffer. Each slide's
 * shapes are flattened out of groups and filtered to tables, auto shapes and SmartArt. Each
 * remaining shape gets a text extractor chosen by its type and seeded with the slide's background
 * color. The text it returns is passed, with the slide number, to a writer built around this
 * extractor for the current read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using Aspose.Slides.Charts;
using Aspose.Slides.SmartArt;
using System.IO;
using Aspose.Slides.Export;

namespace IxvaroHiddenTextExtractor;

internal class PowerPoint : HiddenTextExtractorBase
{
    private Slides.IPowerPointTextWriter _textWriter = null!;

    static PowerPoint()
    {
        var license = new License();
        license.SetLicense("Aspose.Total.NET.lic");
    }

    internal PowerPoint()
    {

    }

    #region Overriden Functions

    public override void ReadHiddenText()
    {
        _textWriter = new Slides.PowerPointTextWriter(this);

        // Only the .ppt and .pptx extensions, in any letter case, are read; any other file yields
        // no text and no error.
        var fileInfo = Path.GetExtension(DocumentFile).ToLowerInvariant();

        if (fileInfo is ".ppt" or ".pptx")
        {
            using var fs = File.OpenRead(DocumentFile);
            ReadHiddentText2007(fs);
        }
    }

    public override void ReadHiddenTextFromStream()
    {
        if (DocumentBuffer!.Length == 0)
        {
            throw new Exception("Unable to read from the specified file.");
        }
        // A new writer is built around this extractor on every read, as in ReadHiddenText.
        _textWriter = new Slides.PowerPointTextWriter(this);
        using var ms = new MemoryStream(DocumentBuffer);
        ReadHiddentText2007(ms);
    }

    #endregion

    #region private Static Functions
    private static bool AreAnyParentsHidden(IShape shape)
    {
        IShape parentGroup;
        do
        {
            parentGroup = shape.ParentGroup;
        } while (parentGroup.IsGrouped);

        return parentGroup.Hidden;
    }

    /// <summary>
    /// Charts, pictures, connectors and OLE frames are skipped because no text extractor is defined
    /// for them. Only tables, auto shapes and SmartArt have an extractor and are read.
    /// </summary>
    private static bool CanReadShape(IPresentationComponent shape)
    {
        return shape is not IChart and not IPictureFrame and not IConnector and not IOleObjectFrame && shape is ITable or IAutoShape or ISmartArt;
    }

    private static bool IsGroupShape(IPresentationComponent shape)
    {
        return shape is IGroupShape;
    }

    /// <summary>
    /// A shape that is visible but grouped takes its hidden state from AreAnyParentsHidden. An
    /// ungrouped or already hidden shape answers with its own flag.
    /// </summary>
    private static bool IsShapeHidden(IShape shape)
    {
        return !shape.Hidden && shape.IsGrouped ? AreAnyParentsHidden(shape) : shape.Hidden;
    }
    #endregion

    #region private Functions
    private IEnumerable<IShape> GetChildShapes(IPresentationComponent shape)
    {
        if (shape is not IGroupShape groupShape)
        {
            throw new ArgumentException("Shape was expected to be of type IGroupShape", "shape");
        }

        return GetShapes(groupShape.Shapes);
    }

    /// <summary>
    /// Flattens groups recursively. A group is replaced by its leaf shapes and is never returned
    /// itself, so [A, Group(B, Group(C))] becomes [A, B, C].
    /// </summary>
    private IEnumerable<IShape> GetShapes(IEnumerable<IShape> shapes)
    {
        var retVal = new List<IShape>();

        foreach (var shape in shapes)
        {
            if (IsGroupShape(shape))
            {
                retVal.AddRange(GetChildShapes(shape));
            }
            else
            {
                retVal.Add(shape);
            }
        }

        return retVal;
    }

    /// <summary>
    /// A fresh paragraph extractor seeded with the slide background color is built for each shape
    /// and handed to whichever shape extractor matches.
    /// </summary>
    private Slides.IShapeTextExtractor GetTextExtractor(IShape shape, System.Drawing.Color slideBackgroundColor)
    {
        Slides.IParagraphTextExtractor
            paragraphTextExtractor = new Slides.ParagraphTextExtractor(slideBackgroundColor);

        switch (shape)
        {
            case ITable:
                return new Slides.TableTextExtractor(paragraphTextExtractor);
            case IAutoShape:
                return new Slides.AutoShapeTextExtractor(paragraphTextExtractor);
            case ISmartArt:
                return new Slides.SmartArtTextExtractor(paragraphTextExtractor);
        }
        // Any other shape type is rejected; CanReadShape keeps such shapes from reaching here.
        throw new ArgumentException("A IShapeTextExtractor has not been defined for type: " + shape.GetType().Name,
            "shape");
    }

    /// <summary>
    /// The presentation is disposed when the loop ends, while the stream stays owned and closed by
    /// the caller. Each readable shape's text is written with its slide number, and the slide's
    /// Hidden flag is passed to the extractor.
    /// </summary>
    private void ReadHiddentText2007(Stream ms)
    {
        using var presentation = new Presentation(ms);
        foreach (var slide in presentation.Slides)
        {
            foreach (var shape in GetShapes(slide.Shapes).Where(s => CanReadShape(s)))
            {
                var slideContent =
                    GetTextExtractor(shape, slide.Background.FillFormat.SolidFillColor.Color).GetText(shape, slide.Hidden);

                _textWriter.WriteContent(slide.SlideNumber, slideContent);
            }
        }
    }

    #endregion
}
