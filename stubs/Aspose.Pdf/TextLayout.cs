// Part of the Aspose.Pdf stand-in, for the data wrangler's PDF report (054): a new document's
// paragraphs laid out as text lines and saved through the shared text-PDF writer
// (AsposeShared/TextPdfWriter.cs). A text fragment is one line (centred or right-aligned when
// asked). A table gives a line per row: each cell's text is padded to its column's width
// (ColumnWidths in points; ColSpan joins columns), wraps within it when longer, and a table in a
// cell is laid out inside the cell. A cell with a background colour is filled with '#' (the
// report's bars); table and row borders are rules of '-'. Fonts, sizes, colours and margins are
// not drawn, and an image, which needs a renderer, is left out. Stamps go on a page's last lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Aspose.Pdf.Text;
using AsposeStandIn;

namespace Aspose.Pdf
{
    public partial class Document
    {
        // The bottom lines of each page are kept for stamps, which the library draws in the margin.
        private const int StampLines = 2;

        // A4, the library's page when none is set.
        private float PageWidth => PageInfo.Width > 0 ? (float)PageInfo.Width : 595f;

        private float PageHeight => PageInfo.Height > 0 ? (float)PageInfo.Height : 842f;

        /// <summary>
        /// Lays out the paragraphs added so far to a new document's pages. What does not fit on a
        /// page runs on to pages inserted after it, so the page count is final afterwards.
        /// </summary>
        public void ProcessParagraphs()
        {
            if (!Pages.IsNew) return;
            int room = Math.Max(1, TextPdfWriter.LinesPerPage(PageHeight) - StampLines);
            int width = TextPdfWriter.MaxChars(PageWidth);
            foreach (var page in Pages.ToList().Where(p => p.Lines == null))
            {
                var lines = TextLayout.Lines(page.Paragraphs, width);
                page.Lines = lines.Take(room).ToList();
                var last = page;
                for (int at = room; at < lines.Count; at += room)
                {
                    last = Pages.InsertAfter(last);
                    last.Lines = lines.Skip(at).Take(room).ToList();
                }
            }
        }

        private void SaveLaidOut(Stream outputStream)
        {
            ProcessParagraphs();
            int lastLine = TextPdfWriter.LinesPerPage(PageHeight);
            int width = TextPdfWriter.MaxChars(PageWidth);
            var pages = new List<List<string>>();
            foreach (var page in Pages)
            {
                var lines = new List<string>(page.Lines);
                if (page.Stamps.Count > 0)
                {
                    while (lines.Count < lastLine - page.Stamps.Count) lines.Add(string.Empty);
                    lines.AddRange(page.Stamps.Select(s => TextLayout.Align(s, s.Text, width).TrimEnd()));
                }
                pages.Add(lines);
            }
            TextPdfWriter.WritePages(outputStream, pages, PageWidth, PageHeight);
        }
    }

    public partial class Page
    {
        /// <summary>A new document's page as laid out by ProcessParagraphs.</summary>
        internal List<string> Lines { get; set; }
    }

    internal static class TextLayout
    {
        public static List<string> Lines(Paragraphs paragraphs, int width)
        {
            var lines = new List<string>();
            for (int i = 0; i < paragraphs.Count; i++)
            {
                switch (paragraphs[i])
                {
                    case TextFragment text:
                        lines.AddRange(Wrap(text.Text, width).Select(l => Align(text, l, width).TrimEnd()));
                        break;
                    case Table table:
                        lines.AddRange(Lines(table, width));
                        break;
                }
            }
            return lines;
        }

        /// <summary>A fragment's text placed in a line of the given width, padded on the left as aligned.</summary>
        public static string Align(TextFragment text, string line, int width)
        {
            var alignment = text.TextState.HorizontalAlignment != HorizontalAlignment.None ? text.TextState.HorizontalAlignment : text.HorizontalAlignment;
            int free = Math.Max(0, width - line.Length);
            if (alignment == HorizontalAlignment.Right) return new string(' ', free) + line;
            if (alignment == HorizontalAlignment.Center) return new string(' ', free / 2) + line;
            return line;
        }

        private static List<string> Lines(Table table, int width)
        {
            var columns = (table.ColumnWidths ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => (int)(double.Parse(w, CultureInfo.InvariantCulture) / TextPdfWriter.CharWidth)).ToList();
            var rule = new string('-', Math.Min(width, columns.Count > 0 ? columns.Sum() : width));
            var lines = new List<string>();
            if (Has(table.Border, BorderSide.Top)) lines.Add(rule);
            foreach (var row in table.Rows)
            {
                if (Has(row.Border, BorderSide.Top)) lines.Add(rule);
                var cells = new List<List<string>>();
                var widths = new List<int>();
                int column = 0, used = 0;
                foreach (var cell in row.Cells)
                {
                    int span = Math.Max(1, cell.ColSpan);
                    // Columns past those listed take the rest of the line.
                    int cellWidth = column < columns.Count ? columns.Skip(column).Take(span).Sum() : Math.Max(1, width - used);
                    column += span;
                    used += cellWidth;
                    widths.Add(cellWidth);
                    cells.Add(CellLines(cell, cellWidth));
                }
                int height = cells.Count == 0 ? 0 : cells.Max(c => c.Count);
                for (int l = 0; l < height; l++)
                    lines.Add(string.Concat(cells.Select((c, i) => l < c.Count ? c[l] : new string(' ', widths[i]))).TrimEnd());
                if (Has(row.Border, BorderSide.Bottom)) lines.Add(rule);
            }
            if (Has(table.Border, BorderSide.Bottom)) lines.Add(rule);
            return lines;
        }

        private static List<string> CellLines(Cell cell, int width)
        {
            var lines = new List<string>();
            for (int i = 0; i < cell.Paragraphs.Count; i++)
            {
                switch (cell.Paragraphs[i])
                {
                    case TextFragment text:
                        lines.AddRange(Wrap(text.Text, width).Select(l => Align(text, l, width)));
                        break;
                    case Table table:
                        lines.AddRange(Lines(table, width));
                        break;
                }
            }
            if (lines.Count == 0) lines.Add(string.Empty);
            char fill = cell.BackgroundColor != null ? '#' : ' ';
            return lines.Select(l => (fill == '#' && l.Trim().Length == 0 ? string.Empty : l).PadRight(width, fill).Substring(0, Math.Max(width, 0))).ToList();
        }

        private static IEnumerable<string> Wrap(string text, int width)
        {
            text = text ?? string.Empty;
            if (width <= 0 || text.Length <= width)
            {
                yield return width <= 0 ? string.Empty : text;
                yield break;
            }
            for (int at = 0; at < text.Length; at += width)
                yield return text.Substring(at, Math.Min(width, text.Length - at));
        }

        private static bool Has(BorderInfo border, BorderSide side) => border != null && (border.BorderSide & side) == side;
    }
}
