/*
 * Scans every non-blank text portion of a paragraph collection and keeps the portions whose
 * resolved colour matches the background, each followed by a space. When the given background
 * counts as transparent, portions are compared with the slide background colour passed to the
 * constructor instead.
 */
using System.Drawing;
using System.Linq;
using System.Text;
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal class ParagraphTextExtractor : IParagraphTextExtractor
    {
        private readonly Color _slideBackgroundColor;

        public ParagraphTextExtractor(Color slideBackgroundColor)
        {
            _slideBackgroundColor = slideBackgroundColor;
        }

        public string GetText(IParagraphCollection paragraphs, Color backColor)
        {
            StringBuilder text = new StringBuilder();

           
            foreach (var p in paragraphs.SelectMany(paragraph => paragraph.Portions.Where(p => !string.IsNullOrWhiteSpace(p.Text))))
            {
                // With no fill or an undefined fill, the portion's solid colour is used as it
                // stands. For any other fill, an empty solid colour falls back to black.
                Color foreColor;
                if (p.PortionFormat.FillFormat.FillType == FillType.NoFill || p.PortionFormat.FillFormat.FillType ==FillType.NotDefined)
                {
                    foreColor = p.PortionFormat.FillFormat.SolidFillColor.Color;
                }
                else
                {
                    foreColor = p.PortionFormat.FillFormat.SolidFillColor.Color.IsEmpty ? Color.Black : p.PortionFormat.FillFormat.SolidFillColor.Color;
                }

                // At most one branch runs for each portion. The slide colour is the reference when
                // backColor is transparent, and backColor is the reference otherwise. A portion
                // that matches neither is skipped.
                if (backColor.IsTransparent() && foreColor.IsRgbEquivalentTo(_slideBackgroundColor))
                {
                    text.Append(p.Text).Append(" ");
                }
                else if (!backColor.IsTransparent() && foreColor.IsRgbEquivalentTo(backColor))
                {
                    text.Append(p.Text).Append(" ");
                }
            }

            return text.ToString();
        }
    }
}
