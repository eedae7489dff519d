/*
 * Collects text from every SmartArt node. A node gives its full text when the slide or the
 * SmartArt is hidden, and otherwise only the paragraphs whose colour matches the fill of the
 * node's shapes. The results from all nodes are joined with no separator, so the text of
 * neighbouring nodes can run together.
 */
using System.Linq;
using System.Text;
using Aspose.Slides;
using Aspose.Slides.SmartArt;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal class SmartArtTextExtractor : ShapeTextExtractorBase<ISmartArt>, IShapeTextExtractor
    {
        private readonly IParagraphTextExtractor _paragraphTextExtractor;

        public SmartArtTextExtractor(IParagraphTextExtractor paragraphTextExtractor)
        {
            _paragraphTextExtractor = paragraphTextExtractor;
        }

        public string GetText(IShape smartArt, bool slideHidden)
        {
             var context=new StringBuilder();

            // A node without a text frame adds nothing. The hidden check is repeated for each node
            // but depends only on the SmartArt and the slide, so it gives the same answer for
            // every node.
            foreach (ISmartArtNode node in ((SmartArt)smartArt).AllNodes)
            {
                if (node.TextFrame == null)
                {
                    context.Append("");
                    continue;
                }

                if (slideHidden || smartArt.IsHiddenOrHasHiddenParents())
                {
                    context.Append(GetSmartArtText(node));
                    continue;
                }

               context.Append(GetHiddenText(node));
               
            }

            return context.ToString();

        }

        private string GetSmartArtText(ISmartArtNode smartArt)
        {
            return smartArt.TextFrame.Text;
        }


        /// <summary>
        /// 获取隐藏的文字
        /// </summary>
        private string GetHiddenText(ISmartArtNode node)
        {
            StringBuilder context=new StringBuilder();
            // A gradient shape adds one line for each stop colour whose match is non-blank. The
            // first shape with any other fill returns its own match straight away, so lines
            // gathered from earlier gradient shapes are left out and later shapes are not visited.
            // A node with no shapes yields an empty string.
            foreach (ISmartArtShape shape in node.Shapes)
            { 
                if (shape.FillFormat.FillType == FillType.Gradient)
                {
                    foreach (var color in shape.FillFormat.GradientFormat.GradientStops.Select(gradientStop => gradientStop.Color.Color))
                    {
                        string text = _paragraphTextExtractor.GetText(node.TextFrame.Paragraphs, color);
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            context.AppendLine(text);
                        }
                    }
                }
                else
                {
                    var backColor = shape.FillFormat.SolidFillColor.Color;
                    // No fill or an undefined fill is treated as a white background, and the shape
                    // style is not consulted here.
                    if (shape.FillFormat.FillType ==FillType.NoFill || shape.FillFormat.FillType ==FillType.NotDefined)
                    {
                        backColor = System.Drawing.Color.White;
                    }

                    return _paragraphTextExtractor.GetText(node.TextFrame.Paragraphs, backColor);
                }
                
            }

            return context.ToString();

        }

    }
}
