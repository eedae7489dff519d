/*
 * Writes OCR results into a new PDF 1.4 file. It feeds the input images to the base OCR in batches
 * of 100 and adds each image with its recognized page through a document builder. InitOcr runs
 * first, the file is saved after each full batch and again at the end, and the cancel token is
 * checked after every page.
 */
using Production.Imaging.Common.Models;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Ocr;

namespace Production.Imaging.Ocr
{
    internal class OcrTargetPdf : OcrTargetBase, IOcrTarget
    {
        #region Public methods

        /// <summary>
        /// Perform OCR and write the resulting PDF to targetFileName
        /// </summary>
        /// <param name="targetFileName">The file to write the PDF output to</param>
        /// <param name="collection">The the images</param>
        /// <param name="options">The OCR options</param>
        public void Execute(string targetFileName, ImageCollection collection, OcrOptions options)
        {
            InitOcr(options);

            using (var targetPdf = new PdfDocument(targetFileName, PdfFormat.Pdf_14))
            {
                // Each page takes its size from its image and stores the image data with JPEG
                // compression.
                var ocrPdfDocument = new PdfDocumentBuilder(targetPdf)
                {
                    ImageCompression = PdfCompression.Jpeg,
                    PageCreationMode = PdfPageCreationMode.AutoDetectSize,
                };
                int pageNumber = 0;
                ImageCollection imageCollection = new ImageCollection();
                foreach (var curPage in collection)
                {
                    pageNumber++;
                    imageCollection.Add(curPage);
                    // For 250 images, batches are recognized after pages 100 and 200, and the last
                    // 50 are handled after the loop.
                    if (pageNumber % 100 == 0)
                    {
                        foreach (var pageResult in GetPages(imageCollection, options))
                        {
                            // Add the page 
                            ocrPdfDocument.AddPage(pageResult.Image, pageResult.Page);
                        }
                        // Saving after each batch writes its pages before the batch's collection
                        // is disposed and replaced.
                        targetPdf.SaveChanges();
                        imageCollection.Dispose();
                        imageCollection = new ImageCollection();
                    }

                    options.CancelToken.ThrowIfCancellationRequested();
                }
                // process the remaining pics
                if (imageCollection.Count > 0)
                {
                    foreach (var pageResult in GetPages(imageCollection, options))
                    {
                        // Add the page 
                        ocrPdfDocument.AddPage(pageResult.Image, pageResult.Page);
                    }
                }
                // Save the PDF file
                targetPdf.SaveChanges();
            }
        }

        #endregion
    }
}
