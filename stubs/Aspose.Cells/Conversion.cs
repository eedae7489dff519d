// Stand-in for Aspose.Cells (added for 044 Production.Imaging): opening a workbook file (with a
// password option), the licence from a stream (refused), fitting columns, and saving to PDF. Saving to PDF
// is the plain renderer of the stand-ins: each sheet's name, then its rows (cell values separated
// by tabs), on letter pages; the page saving callback is told of each page. An encrypted workbook
// can't be decrypted here: every password is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AsposeStandIn;
using Aspose.Cells.Rendering;

namespace Aspose.Cells
{
    public class CellsException : Exception
    {
        public CellsException(string message) : base(message) { }
    }

    public enum GridlineType { Dotted, Hair }
    public enum TextCrossType { Default, CrossKeep, CrossOverride, StrictInCell }

    public partial class License
    {
        /// <summary>A licence stream is not accepted (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(Stream stream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public partial class LoadOptions
    {
        public string Password { get; set; }
    }

    public partial class Workbook
    {
        public Workbook(string fileName) : this(fileName, new LoadOptions()) { }

        public Workbook(string fileName, LoadOptions options) : this(Open(fileName), options) { }

        private static Stream Open(string fileName)
        {
            var bytes = File.ReadAllBytes(fileName);
            if (new FormatSniff(new MemoryStream(bytes)).HasOleStream("EncryptedPackage"))
                throw new CellsException("Invalid password.");
            return new MemoryStream(bytes);
        }

        public void Save(string fileName, PdfSaveOptions options)
        {
            var pages = new List<string>();
            var lines = new List<string>();
            foreach (var sheet in Worksheets)
            {
                lines.Add(sheet.Name);
                foreach (var row in sheet.Cells.GroupBy(c => c.Row).OrderBy(g => g.Key))
                {
                    var byColumn = row.ToDictionary(c => c.Column, c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture));
                    lines.Add(string.Join("\t", Enumerable.Range(0, byColumn.Keys.Max() + 1).Select(i => byColumn.TryGetValue(i, out var v) ? v : "")));
                }
                lines.Add(string.Empty);
            }
            // One page per 46 lines, as the text writer lays them out on a letter page.
            int pageCount = Math.Max(1, (lines.Count + 45) / 46);
            for (int i = 0; i < pageCount; i++)
            {
                options?.PageSavingCallback?.PageStartSaving(new PageStartSavingArgs(i, pageCount));
                options?.PageSavingCallback?.PageEndSaving(new PageEndSavingArgs(i, pageCount));
            }
            TextPdfWriter.Write(fileName, lines);
        }
    }

    public partial class Worksheet
    {
        /// <summary>Column widths are not part of the plain model; the text is written whole anyway.</summary>
        public void AutoFitColumns() { }
    }

    public class PdfSaveOptions
    {
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public PdfCustomPropertiesExport CustomPropertiesExport { get; set; }
        public IPageSavingCallback PageSavingCallback { get; set; }
        public GridlineType GridlineType { get; set; }
        public PdfOptimizationType OptimizationType { get; set; }
        public TextCrossType TextCrossType { get; set; }
        public bool CalculateFormula { get; set; }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum PdfCustomPropertiesExport { None, Standard }
    public enum PdfOptimizationType { Standard, MinimumSize }

    public class PageStartSavingArgs
    {
        internal PageStartSavingArgs(int pageIndex, int pageCount) { PageIndex = pageIndex; PageCount = pageCount; }
        public int PageIndex { get; }
        public int PageCount { get; }
    }

    public class PageEndSavingArgs
    {
        internal PageEndSavingArgs(int pageIndex, int pageCount) { PageIndex = pageIndex; PageCount = pageCount; }
        public int PageIndex { get; }
        public int PageCount { get; }
    }

    public interface IPageSavingCallback
    {
        void PageStartSaving(PageStartSavingArgs args);
        void PageEndSaving(PageEndSavingArgs args);
    }
}
