using System.IO;
using Production.Imaging.Common.Models;
using Vintasoft.Imaging;

namespace Production.Imaging.Ocr
{
    /// <summary>
    /// Writes the recognized text of every page to one text file, in page order, with no separator
    /// added between pages.
    /// </summary>
    internal class OcrTargetText : OcrTargetBase, IOcrTarget
    {
        #region Public methods

        /// <summary>
        /// Perform OCR and write the resulting TXT to targetFileName
        /// </summary>
        /// <param name="targetFileName">The file to write the TXT output to</param>
        /// <param name="collection">The the images</param>
        /// <param name="options">The OCR options</param>
        public void Execute(string targetFileName, ImageCollection collection, OcrOptions options)
        {
            InitOcr(options);
            // Create a output file
            using (StreamWriter streamWriter = new StreamWriter(targetFileName))
            {
                // Process each images
                int pageNumber = 0;
                ImageCollection imageCollection = new ImageCollection();
                foreach (var curPage in collection)
                {
                    pageNumber++;
                    imageCollection.Add(curPage);
                    // Pages are batched in groups of 100, and the text is flushed to disk after
                    // each batch.
                    if (pageNumber % 100 == 0)
                    {
                        foreach (var pageResult in GetPages(imageCollection, options))
                        {
                            // Add the page 
                            streamWriter.Write(pageResult.Page.GetFormattedText());
                        }
                        streamWriter.Flush();
                        // Disposing the finished batch frees its images before the next 100 are
                        // collected.
                        imageCollection.Dispose();
                        imageCollection = new ImageCollection();
                    }

                    options.CancelToken.ThrowIfCancellationRequested();
                }
                // process the remaining pics
                if (imageCollection.Count > 0)
                {
                    // Remaining pages that did not fill a batch of 100.
                    foreach (var pageResult in GetPages(imageCollection, options))
                    {
                        // Add the page 
                        streamWriter.Write(pageResult.Page.GetFormattedText());
                    }
                }
            }
        }
        #endregion
    }
}
