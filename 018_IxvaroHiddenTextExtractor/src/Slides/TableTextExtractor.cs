using System.Drawing;
using System.Linq;
using System.Text;
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    /// <summary>
    /// Reports table text whose colour matches its own cell's fill.
    /// </summary>
    internal class TableTextExtractor : ShapeTextExtractorBase<ITable>, IShapeTextExtractor
    {
        private readonly IParagraphTextExtractor _paragraphTextExtractor;

        public TableTextExtractor(IParagraphTextExtractor paragraphTextExtractor)
        {
            _paragraphTextExtractor = paragraphTextExtractor;
        }


        public string GetText(IShape shape,bool slideHidden)
        {
            var table = CastShape(shape);
            StringBuilder text = new StringBuilder();
            // Walks cells row by row; every cell adds a line, even when it holds no match.
            foreach (ICell cell in table.Rows.SelectMany(row => row))
            {
                var backColor = cell.CellFormat.FillFormat.SolidFillColor.Color;
                text.AppendLine(_paragraphTextExtractor.GetText(cell.TextFrame.Paragraphs, backColor));
            }

            return text.ToString();
        }
    }
}
