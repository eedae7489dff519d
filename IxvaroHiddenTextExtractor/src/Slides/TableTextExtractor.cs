/*
 * Walks a table cell by cell, row after row, and writes one line per cell. Each line holds the
 * cell's full text when the table or slide is hidden, and otherwise only the text coloured like
 * that cell's solid fill.
 */
using System.Drawing;
using System.Linq;
using System.Text;
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    /// <summary>
    /// Reports table text whose colour matches its own cell's fill, or all table text when the table is hidden.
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
            bool allText = slideHidden || shape.IsHiddenOrHasHiddenParents();
            StringBuilder text = new StringBuilder();
            foreach (ICell cell in table.Rows.SelectMany(row => row))
            {
                // Every cell adds a line even when its result is empty, so the output has exactly
                // one line per cell. The background is read from the solid fill colour whatever
                // the fill type is.
                var backColor = cell.CellFormat.FillFormat.SolidFillColor.Color;
                text.AppendLine(allText ? cell.TextFrame.Text : _paragraphTextExtractor.GetText(cell.TextFrame.Paragraphs, backColor));
            }

            return text.ToString();
        }
    }
}
