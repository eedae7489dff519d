/*
 * Picks the background colour an auto shape's text sits on and asks the paragraph extractor for
 * text drawn in that same colour, or returns the shape's whole text when the slide, the shape or
 * an enclosing group is hidden. Gradient fills are tried once per gradient stop, and the non-blank
 * results are joined one per line.
 */
using System.Linq;
using System.Text;
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal class AutoShapeTextExtractor : ShapeTextExtractorBase<IAutoShape>, IShapeTextExtractor
    {
        private readonly IParagraphTextExtractor _paragraphTextExtractor;

        public AutoShapeTextExtractor(IParagraphTextExtractor paragraphTextExtractor)
        {
            _paragraphTextExtractor = paragraphTextExtractor;
        }

        /// <summary>
        /// A shape without a text frame yields an empty string. A hidden slide, shape or ancestor
        /// group skips colour matching, because all of the shape's text is then out of sight.
        /// </summary>
        public string GetText(IShape shape,bool slideHidden)
        {
            var autoShape = CastShape(shape);

            if (autoShape.TextFrame == null)
            {
                return string.Empty;
            }

            return slideHidden || shape.IsHiddenOrHasHiddenParents() ? GetAutoShapeText(autoShape) : GetHiddenText(autoShape);
        }

        private string  GetAutoShapeText(IAutoShape autoShape)
        {
            return autoShape.TextFrame.Text;
        }

        /// <summary>
        /// 获取隐藏的文字
        /// </summary>
        private string GetHiddenText(IAutoShape autoShape)
        {
            // Each gradient stop colour is treated as a possible background, so text matching any
            // stop is collected. A stop whose match is only whitespace adds nothing.
            if (autoShape.FillFormat.FillType == FillType.Gradient)
            {
                IGradientFormat gradient = autoShape.FillFormat.GradientFormat;
                StringBuilder context = new StringBuilder();
                foreach (var color in gradient.GradientStops.Select(gradientStop => gradientStop.Color.Color))
                {
                    string text = _paragraphTextExtractor.GetText(autoShape.TextFrame.Paragraphs, color);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        context.AppendLine(text);
                    }
                }

                return context.ToString();
            }

            var backColor = autoShape.FillFormat.SolidFillColor.Color;
            // A shape with no fill of its own, or an undefined fill, uses its style's fill colour
            // as the background, or white when it has no style.
            if (autoShape.FillFormat.FillType == FillType.NoFill || autoShape.FillFormat.FillType ==FillType.NotDefined)
            {

                if (autoShape.ShapeStyle == null)
                {
                    backColor = System.Drawing.Color.White;
                }
                else
                {
                    backColor = autoShape.ShapeStyle.FillColor.Color;
                }
            }


            return _paragraphTextExtractor.GetText(autoShape.TextFrame.Paragraphs, backColor);
        }
    }
}
