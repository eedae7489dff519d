/*
 * Renders an Excel workbook to PDF. A plain open is tried first. If it fails with the exact
 * message "Invalid password." and passwords were supplied, the list goes to ExcelDecryptor and the
 * workbook it returns is saved instead. Before saving, columns on every sheet are auto-fitted, and
 * a page callback checks the cancel token after each page.
 */
using System;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Production.Imaging.Helpers;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class ExcelFileHandler : FileHandlerBase, IFileHandler
    {
        public ExcelFileHandler(FileHandlerOptions options) : base(options)
        {
        }

        public void Execute() {
            try
            {
                using var book = new Workbook(Options.SourceFile);
                SaveAsPdf(book);
            }
            catch (Exception e) {
                //invalid password.
                if (e.Message.CompareTo("Invalid password.") == 0 && Options.Passwords != null && Options.Passwords.Count > 0)
                {
                    // Any other failure is rethrown. A failure whose message starts with the
                    // callback's timeout text becomes an OperationCanceledException, and the rest
                    // propagate as caught.
                    var decryptor = new ExcelDecryptor();
                    using (var book = decryptor.DecryptOfficeDocuments<Workbook>(Options.SourceFile, Options.Passwords))
                    {                           
                          
                        // A null workbook from the decryptor ends in a ProductionImagingException.
                        if (book != null)
                        {
                            SaveAsPdf(book);
                        }
                        else
                        {
                            throw new ProductionImagingException("Unknown Exception Occurred Trying to Open Password Protected File");
                        }
                    }
                }
                else if (e.Message.StartsWith("File saving timed out at")) throw new OperationCanceledException(e.Message);
                else throw e;
               
            }          
        }

        private void SaveAsPdf(Workbook book)
        {
            foreach (Worksheet worksheet in book.Worksheets)
            {
                worksheet.AutoFitColumns();
            }

            // Each sheet's columns go on one page width, and formulas are recalculated during the
            // save.
            PdfSaveOptions pdfSaveOptions = new()
            {
                AllColumnsInOnePagePerSheet = true,
                CustomPropertiesExport = PdfCustomPropertiesExport.Standard,
                PageSavingCallback = new CellsPageSavingCallback(Options.CancelToken),
                GridlineType = GridlineType.Hair,
                OptimizationType = PdfOptimizationType.MinimumSize,
                TextCrossType = TextCrossType.CrossOverride,
                CalculateFormula = true
            };
            book.Save(Options.TargetFile, pdfSaveOptions);
        }
    }

    public class CellsPageSavingCallback : IPageSavingCallback
    {
        System.Threading.CancellationToken CancelToken { get; set; }
        public CellsPageSavingCallback(System.Threading.CancellationToken cancelToken) {
            CancelToken = cancelToken;
        }
        /// <summary>
        /// Throwing is how cancellation stops the save. The message begins with the text Execute
        /// looks for to report a timeout.
        /// </summary>
        public void PageEndSaving(PageEndSavingArgs args)
        {
            if (CancelToken.IsCancellationRequested)
            {
                throw new OperationCanceledException($"File saving timed out at {args.PageIndex}/{args.PageCount} page(s).");
            }
        }

        public void PageStartSaving(PageStartSavingArgs args)
        {
           
        }
    }
    
    public class ExcelDecryptor : DecryptorBase
    {
        public override Workbook OpenDocument<Workbook>(string sourceFile, string password)
        {
            var opts = new Aspose.Cells.LoadOptions
            {
                Password = password
            };

            // Workbook here is the method's type parameter, not the Aspose.Cells class, so the
            // instance is built by reflection from a constructor taking the path and load options.
            return (Workbook)Activator.CreateInstance(typeof(Workbook), sourceFile, opts);            
        }
    }
}
