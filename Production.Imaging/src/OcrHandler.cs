/*
 * Runs OCR over a set of source image files and writes the results through an OCR target, either
 * one output per source file or one combined output. Execute picks the target from the requested
 * file type and loads the sources into image collections rendered at 300 dpi. It hands each
 * collection and its output path to the target, and turns any exception into a failed status
 * instead of throwing. CreateTargetFileName builds every output path from a file name and the
 * options' target directory.
 */
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Models;
using Production.Imaging.Common.Results;
using System;
using System.IO;
using Production.Imaging.Ocr;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Codecs.Decoders;

namespace Production.Imaging
{
    internal class OcrHandler
    {
        internal static ResultStatus Execute(OcrOptions options)
        {
            var status = new ResultStatus(ErrorCodes.Success);
            IOcrTarget target;
            // Only Pdf selects the PDF target; every other target file type falls through to the
            // text target.
            if (options.TargetFileType == TargetFileTypes.Pdf)
                target = new OcrTargetPdf();
            else
                target = new OcrTargetText();

            try
            {
                // With no target file name, each source is processed alone and named after itself;
                // otherwise all sources are merged into one collection and one output named after
                // TargetFileName.
                if (string.IsNullOrWhiteSpace(options.TargetFileName))
                {
                    foreach (var file in options.SourceFiles)
                    {
                        using (var images = new ImageCollection())
                        {
                            images.SetRenderingSettings(new RenderingSettings(new Resolution(300, 300))
                            { OptimizeImageDrawing = false });
                            try
                            {
                                // An exception here or in the target escapes the loop to the outer
                                // catch, so the remaining files are not processed.
                                images.Add(file);
                                target.Execute(CreateTargetFileName(file, options), images, options);
                            }
                            finally
                            {
                                // The loaded images are cleared and disposed here even when Add or
                                // the target throws, before the using disposes the collection
                                // itself.
                                images.ClearAndDisposeItems();
                            }
                        }
                    }
                }
                else
                {
                    var images = new ImageCollection();
                    images.SetRenderingSettings(new RenderingSettings(new Resolution(300, 300))
                    { OptimizeImageDrawing = false });
                    try
                    {
                        foreach (var file in options.SourceFiles)
                            images.Add(file);

                        target.Execute(CreateTargetFileName(options.TargetFileName, options), images, options);
                    }
                    finally
                    {
                        images.ClearAndDisposeItems();
                        // No using wraps this collection, so it is disposed explicitly after its
                        // items.
                        images.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                status.SetException(ex);
            }
            finally
            {
                target.Dispose();
            }

            return status;
        }

        /// <summary>
        /// Construct the target file name and keep the base name the same and change the extension
        /// </summary>
        /// <param name="source"></param>
        /// <param name="options"></param>
        /// <returns>Target file name and path</returns>
        private static string CreateTargetFileName(string source, OcrOptions options)
        {
            // For example, source "scan.tif" with target type Pdf yields "scan.Pdf", because the
            // enum member name serves as the extension; it is then placed in TargetDirectory.
            var newname = Path.GetFileNameWithoutExtension(source) + "." + System.Enum.GetName(typeof(TargetFileTypes), options.TargetFileType);
            return Path.Combine(options.TargetDirectory, newname);
        }
    }
}
