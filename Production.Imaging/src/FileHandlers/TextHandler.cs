/*
 * Converts a plain-text source file to PDF with Aspose.Words. Execute loads the text with a
 * progress callback tied to the cancel token and with numbering detection off, then SaveAsPdf
 * writes the target file. Cancellation is rethrown unchanged, while any other failure becomes a
 * ProductionImagingException carrying the original message.
 */
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using Production.Imaging.Helpers;
using Production.Imaging.Models;
using System;

namespace Production.Imaging.FileHandlers
{
    internal class TextHandler : FileHandlerBase, IFileHandler
    {
        public TextHandler(FileHandlerOptions options)
            : base(options) { }

        public void Execute()
        {
            try
            {
                LoadingProgressCallback callback = new LoadingProgressCallback(Options.CancelToken);
                {
                    var loadOptions = new TxtLoadOptions();
                    // Lines that look numbered stay plain text rather than being turned into list
                    // items.
                    loadOptions.AutoNumberingDetection = false;
                    loadOptions.ProgressCallback = callback;

                    Aspose.Words.Document doc = new Aspose.Words.Document(Options.SourceFile, loadOptions);
                    SaveAsPdf(doc);
                }
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new ProductionImagingException($"Unknown exception occurred opening the file.\n{ex.Message}");
            }
        }

        private void SaveAsPdf(Aspose.Words.Document doc)
        {
            // Fields are not recalculated during the save, so the PDF keeps their values as
            // loaded.
            Aspose.Words.Saving.PdfSaveOptions saveOptions = new PdfSaveOptions() { SaveFormat = Aspose.Words.SaveFormat.Pdf, UpdateFields = false };

            doc.Save(Options.TargetFile, saveOptions);
        }

    }
}
