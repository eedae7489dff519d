/*
 * Contract for getting paragraph text whose colour matches a given background.
 */
using System.Drawing;
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal interface IParagraphTextExtractor
    {
        string GetText(IParagraphCollection paragraphs, Color backColor);
    }
}
