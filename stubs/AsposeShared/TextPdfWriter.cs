// Part of the Aspose stand-ins (linked into Words, Cells, Slides, Diagram, Pdf): the plain "render
// to PDF" of a document whose layout is not computed. The document's text lines are written as
// Helvetica text, top to bottom, on as many pages of the given size as they fill (long lines
// wrap); the file is a real PDF with one content stream per page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace AsposeStandIn
{
    internal static class TextPdfWriter
    {
        private const float Margin = 72f;
        private const float FontSize = 11f;
        private const float Leading = 14f;
        private static readonly Encoding WinAnsi = Encoding.GetEncoding(1252);

        /// <summary>The width of one character in points: Helvetica averages about half an em.</summary>
        public const float CharWidth = FontSize * 0.5f;

        /// <summary>How many characters fit on one line of a page this wide (longer lines wrap).</summary>
        public static int MaxChars(float pageWidth) => Math.Max(10, (int)((pageWidth - 2 * Margin) / CharWidth));

        /// <summary>How many lines fit on a page this high.</summary>
        public static int LinesPerPage(float pageHeight) => Math.Max(1, (int)((pageHeight - 2 * Margin) / Leading));

        public static void Write(string path, IEnumerable<string> lines, float pageWidth = 612f, float pageHeight = 792f)
        {
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write)) Write(fs, lines, pageWidth, pageHeight);
        }

        public static void Write(Stream stream, IEnumerable<string> lines, float pageWidth = 612f, float pageHeight = 792f)
            => WritePages(stream, new[] { lines }, pageWidth, pageHeight);

        /// <summary>Each item starts a new page (and runs on to more pages when it doesn't fit).</summary>
        public static void WritePages(string path, IEnumerable<IEnumerable<string>> pageTexts, float pageWidth, float pageHeight)
        {
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write)) WritePages(fs, pageTexts, pageWidth, pageHeight);
        }

        public static void WritePages(Stream stream, IEnumerable<IEnumerable<string>> pageTexts, float pageWidth, float pageHeight)
        {
            int maxChars = MaxChars(pageWidth);
            int linesPerPage = LinesPerPage(pageHeight);
            var pages = new List<List<string>>();
            foreach (var text in pageTexts)
            {
                var wrapped = new List<string>();
                foreach (var raw in text ?? new string[0])
                {
                    var line = (raw ?? string.Empty).Replace("\t", "    ").TrimEnd('\r');
                    do
                    {
                        wrapped.Add(line.Length > maxChars ? line.Substring(0, maxChars) : line);
                        line = line.Length > maxChars ? line.Substring(maxChars) : string.Empty;
                    } while (line.Length > 0);
                }
                if (wrapped.Count == 0) pages.Add(new List<string>());
                for (int i = 0; i < wrapped.Count; i += linesPerPage)
                    pages.Add(wrapped.GetRange(i, Math.Min(linesPerPage, wrapped.Count - i)));
            }
            if (pages.Count == 0) pages.Add(new List<string>());

            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var objects = new List<string>();
            // 1: catalog, 2: page tree, 3: font, then a page and its content per page
            int pageCount = pages.Count;
            var kids = new StringBuilder();
            for (int p = 0; p < pageCount; p++) kids.Append(4 + 2 * p).Append(" 0 R ");
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add($"<< /Type /Pages /Kids [{kids}] /Count {pageCount} >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
            for (int p = 0; p < pageCount; p++)
            {
                var content = new StringBuilder();
                content.Append($"BT /F1 {F(FontSize)} Tf {F(Leading)} TL {F(Margin)} {F(pageHeight - Margin)} Td\n");
                foreach (var line in pages[p]) content.Append('(').Append(Escape(line)).Append(") '\n");
                content.Append("ET\n");
                string body = content.ToString();
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {F(pageWidth)} {F(pageHeight)}] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * p} 0 R >>");
                objects.Add($"<< /Length {latin1.GetByteCount(body)} >>\nstream\n{body}endstream");
            }

            var offsets = new List<long>();
            var ms = new MemoryStream();
            void Put(string s) { var b = latin1.GetBytes(s); ms.Write(b, 0, b.Length); }
            Put("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(ms.Position);
                Put($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            long xref = ms.Position;
            Put($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) Put($"{o:D10} 00000 n \n");
            Put($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            ms.Position = 0;
            ms.CopyTo(stream);
        }

        private static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 32) sb.Append(' ');
                // The font's encoding is WinAnsi: characters past Latin-1 (dashes, curly quotes, the
                // euro sign) take their code there, anything else becomes '?'.
                else sb.Append(c > 255 ? (char)WinAnsi.GetBytes(new[] { c })[0] : c);
            }
            return sb.ToString();
        }
    }
}
