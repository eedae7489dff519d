/*
 * Contract for getting a shape's hidden text, or all its text when the slide is hidden.
 */
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal interface IShapeTextExtractor
    {
        string GetText(IShape shape,bool slideHidden);
    }
}
