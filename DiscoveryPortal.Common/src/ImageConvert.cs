/*
 * Converts TIFF files with the Aspose imaging library, choosing the output from page count and bit
 * depth. ConvertTiff resets per-call state, loads the input and rejects non-TIFF images. A single
 * page becomes one JPEG. Multiple pages are split into in-memory page streams, and each page is
 * saved as its own JPEG or uncompressed black-and-white TIFF. Results and errors are exposed
 * through the Last* properties, which describe only the most recent call, so one instance should
 * not run conversions concurrently. Constructing an instance loads the license from an embedded
 * resource.
 */
using Aspose.Imaging;
using Aspose.Imaging.FileFormats.Tiff;
using Aspose.Imaging.FileFormats.Tiff.Enums;
using Aspose.Imaging.ImageOptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DiscoveryPortal.Common
{
    public class ImageConvert : IImageConvert
    {
        /// <summary>
        /// Per-page encoded streams filled by SplitMultiplePageTiff and disposed in ConvertTiff's
        /// finally block.
        /// </summary>
        private List<Stream> lastOutputMultiPageTiffStreams;
        private List<FilePath> lastOutputMultipleFilePaths;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageConvert" /> class.
        /// </summary>
        public ImageConvert()
        {
            // The license is set again on every construction, not once per process.
            InitializeAsposeLicenses();
        }

        /// <inheritdoc/>
        public string LastErrorMessage { get; private set; }

        /// <inheritdoc/>
        public FilePath LastOutputFilePath { get; private set; }

        /// <inheritdoc/>
        public IReadOnlyCollection<FilePath> LastOutputMultipleFilePaths
        {
            get
            {
                return lastOutputMultipleFilePaths;
            }
        }

        /// <inheritdoc/>
        public ConversionStatus ConvertTiff(FilePath tiffFilePath, DirectoryPath outputDirectory, string outputFileNameWithoutExtension
          , int maxBitDepthForNoConversion = 1)
        {
            // Reset must run first so the Last* properties describe only this call and the stream
            // list is not null when the finally block disposes it.
            Reset();
            try
            {
                var inputFileName = tiffFilePath.FullPath;
                using (Image inputImage = Image.Load(inputFileName))
                {
                    if (!(inputImage is TiffImage inputTiff))
                    {
                        return ConversionStatus.IncorrectInputType;
                    }
                    // With the default maximum of 1, a 1-bit image counts as bilevel and keeps the
                    // TIFF format, while an 8- or 24-bit image is turned into JPEG.
                    bool backToTiff = inputTiff.BitsPerPixel <= maxBitDepthForNoConversion;
                    int pageCount = inputTiff.Pages.Length;

                    // A single-page bilevel TIFF or a TIFF with no pages is left as it is. A
                    // single page at a higher depth goes on to the JPEG branch, and any multi-page
                    // file goes on to splitting.
                    if ((backToTiff && pageCount <= 1) || pageCount < 1)
                    {
                        return ConversionStatus.NotConverted;
                    }

                    // A null output name is treated as an empty string before it is combined with
                    // the output directory.
                    var outputFileNameNoExtension = PathUtils.Combine(outputDirectory.FullPath, outputFileNameWithoutExtension ?? "");
                    if (pageCount == 1)
                    {
                        var outputFileName = outputFileNameNoExtension + ".jpg";
                        inputTiff.Save(outputFileName, new JpegOptions());
                        LastOutputFilePath = new FilePath(outputFileName);
                        return ConversionStatus.SinglePageSuccess;
                    }
                    // On a split failure, SplitMultiplePageTiff has already set LastErrorMessage,
                    // and this path returns ConversionFailure.
                    if (SplitMultiplePageTiff(inputFileName, inputTiff))
                    {
                        this.lastOutputMultipleFilePaths = new List<FilePath>();
                        int pageNumber = 1;
                        var outputBaseFileNameNoExtension = outputFileNameNoExtension;
                        foreach (var memoryStream in lastOutputMultiPageTiffStreams)
                        {
                            var extension = backToTiff ? "tif" : "jpg";
                            // Example: base "out" with three 24-bit pages gives out_001.jpg,
                            // out_002.jpg and out_003.jpg. D3 pads to at least three digits, so
                            // page 1000 is named out_1000.
                            var outputFileName = $"{outputBaseFileNameNoExtension}_{pageNumber:D3}.{extension}";
                            // Saving the page left the stream position at its end, so it is
                            // rewound before the page is loaded again.
                            memoryStream.Position = 0;
                            using (var image = Image.Load(memoryStream))
                            {
                                if (backToTiff)
                                {
                                    image.Save(outputFileName, new TiffOptions(TiffExpectedFormat.TiffNoCompressionBw));
                                }
                                else
                                {
                                    image.Save(outputFileName, new JpegOptions());
                                }
                            }
                            this.lastOutputMultipleFilePaths.Add(new FilePath(outputFileName));
                            pageNumber++;
                        }
                        return ConversionStatus.MultiPageSuccess;
                    }
                    return ConversionStatus.ConversionFailure;
                }
            }
            catch (Exception e)
            {
                LastErrorMessage = $"Exception thrown converting '{tiffFilePath.FullPath}' to JPEG. Exception: {e.Message}";
                return ConversionStatus.ConversionFailure;
            }
            finally
            {
                // Disposes the page streams on every exit path, including early returns and
                // exceptions.
                lastOutputMultiPageTiffStreams.ForEach(s => s.Dispose());
            }
        }

        /// <summary>
        /// Gets the Aspose license stream.
        /// </summary>
        /// <returns>The Aspose license stream.</returns>
        public static Stream GetAsposeLicenseStream()
        {
            // The resource name is built from this class's namespace plus a fixed file name, so
            // moving the class or renaming the resource changes the lookup.
            return Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(typeof(ImageConvert).Namespace + ".Aspose.Total.NET.lic");
        }

        private static void InitializeAsposeLicenses()
        {
            using (var stream = GetAsposeLicenseStream())
            {
                new License().SetLicense(stream);
            }
        }

        private void Reset()
        {
            LastOutputFilePath = null;
            this.lastOutputMultipleFilePaths = new List<FilePath>();
            LastErrorMessage = string.Empty;
            lastOutputMultiPageTiffStreams = new List<Stream>();
        }

        private bool SplitMultiplePageTiff(string tiffFilePath, Image tiff)
        {
            // Copies the page list so the pages can be enumerated as plain images.
            var images = new List<Image>(((IMultipageImage)tiff).Pages);
            try
            {
                foreach (var page in images)
                {
                    var memoryStream = new MemoryStream();
                    // Each page is encoded with the source TIFF's original save options. Every
                    // stream added before a failure stays in the list and is disposed later by
                    // ConvertTiff.
                    page.Save(memoryStream, tiff.GetOriginalOptions());
                    lastOutputMultiPageTiffStreams.Add(memoryStream);
                }
                return true;
            }
            catch (Exception e)
            {
                LastErrorMessage = "Exception thrown splitting multi-page TIFF '" + tiffFilePath + "'. Exception: " + e.Message;
                return false;
            }
        }
    }
}
