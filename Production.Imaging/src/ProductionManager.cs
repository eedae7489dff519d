/*
 * Public entry for conversion and production. A static constructor licenses the imaging and Aspose
 * libraries, loads the file-type mappings and registers annotation views once per process. Each
 * call then converts every source file to a working file and hands them all to ProduceHandler.
 * ExecuteAsync checks the options and starts CancellableImagingOperation, which runs each
 * converter and the final production on thread-pool threads, with the cancellation token carried
 * inside the options. Failures come back as a ResultStatus instead of an exception, and
 * GetConvertedExtension and GenerateConvertedFilePath decide each working file's extension and
 * unique path.
 */
using Production.Imaging.FileHandlers;
using Production.Imaging.Helpers;
using Production.Imaging.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Production.Imaging.Common.Results;
using Production.Imaging.Common.Models;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
using Imaging.CustomAnnotations;
using Vintasoft.Imaging.Annotation.UI;

namespace Production.Imaging
{
    /// <summary>
    /// Provides Production functions including Document Conversion, Format Conversion, OCR and Naming
    /// </summary>
    public sealed class ProductionManager
    {
        /// <summary>
        /// Holds the first exception from the static constructor; once set, every ExecuteAsync call
        /// returns it without doing any work.
        /// </summary>
        private static readonly Exception LoadStaticException;

        /// <summary>
        /// Each FileTypeMappings value lists source extensions in Mappings and the converted
        /// extension in SetExtension; GetConvertedExtension searches all values.
        /// </summary>
        internal static ConcurrentDictionary<Type, FileTypeMappings> FileMappings;

        /// <summary>
        /// Class constructor
        /// </summary>
        static ProductionManager()
        {
            // The steps run in order and the first failure skips all later ones, so a missing
            // license resource, for example, also leaves FileMappings unloaded.
            try
            {
                PriviDor.Vintasoft.VsLicense.Register();

                // Aspose
                using (var asposeLicense = Assembly.GetExecutingAssembly().GetManifestResourceStream("Production.Imaging.Resources.Aspose.Total.NET.lic"))
                {
                    if (asposeLicense == null)
                        throw new Exception("Missing Aspose license file");

                    // The same embedded license stream is applied to eight Aspose products in
                    // turn.
                    var asposePdfLicense = new Aspose.Pdf.License();
                    asposePdfLicense.SetLicense(asposeLicense);
                    // SetLicense reads the stream forward, so it is rewound to the start before
                    // the next product reads it; the last product needs no rewind.
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeCellLicense = new Aspose.Cells.License();
                    asposeCellLicense.SetLicense(asposeLicense);
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeWordsLicense = new Aspose.Words.License();
                    asposeWordsLicense.SetLicense(asposeLicense);
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeSlidesLicense = new Aspose.Slides.License();
                    asposeSlidesLicense.SetLicense(asposeLicense);
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeEmailLicense = new Aspose.Email.License();
                    asposeEmailLicense.SetLicense(asposeLicense);
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeCadLicense = new Aspose.CAD.License();
                    asposeCadLicense.SetLicense(asposeLicense);
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeDiagramLicense = new Aspose.Diagram.License();
                    asposeDiagramLicense.SetLicense(asposeLicense);
                    asposeLicense.Seek(0, SeekOrigin.Begin);

                    var asposeSvgLicense = new Aspose.Svg.License();
                    asposeSvgLicense.SetLicense(asposeLicense);
                }

                using (var mappingsReader = Assembly.GetExecutingAssembly().GetManifestResourceStream("Production.Imaging.Resources.FileTypeMapping.json"))
                {
                    if (mappingsReader != null)
                    {
                        using (var textReader = new StreamReader(mappingsReader))
                        {
                            using (JsonReader reader = new JsonTextReader(textReader))
                            {
                                FileMappings = JsonSerializer.Create()
                                .Deserialize<ConcurrentDictionary<Type, FileTypeMappings>>(reader);
                            }
                        }
                    }
                }

                // A missing resource or an empty mapping set is fatal, because
                // GetConvertedExtension cannot resolve any extension without mappings.
                if (FileMappings == null || FileMappings.IsEmpty)
                    throw new Exception("No file mappings configured");

                // Custom annotation data types are paired with their views; underline and
                // strikethrough share the same line view.
                AnnotationViewFactory.RegisterViewForAnnotationData(typeof(CrossoutAnnotationData), typeof(CrossoutAnnotationView));
                AnnotationViewFactory.RegisterViewForAnnotationData(typeof(TextUnderlineAnnotationData), typeof(CvLineAnnotationView));
                AnnotationViewFactory.RegisterViewForAnnotationData(typeof(TextStrikethroughAnnotationData), typeof(CvLineAnnotationView));
            }
            catch (Exception ex)
            {
                LoadStaticException = ex;
            }
        }

        /// <summary>
        /// Handles all Production functions including Conversion, OCR and Naming
        /// </summary>
        /// <param name="productionOptions"> Production Options </param>
        /// <returns>Status of the both the main as well as sub-functions (configurable via ProductionControls on ProductionOptions)</returns>
        public ResultStatus ExecuteSync(ProductionOptions productionOptions)
        {
            // Because ExecuteAsync runs on a thread-pool thread, its awaits resume without the
            // caller's synchronization context, so blocking here cannot wait on a context this
            // thread holds.
            return Task.Run(() => ExecuteAsync(productionOptions, CancellationToken.None))
                .GetAwaiter().GetResult();
        }

        /// <summary>
        /// Handles all Production functions including Conversion, OCR and Naming
        /// </summary>
        /// <param name="productionOptions">The production options.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task<ResultStatus> ExecuteAsync(ProductionOptions productionOptions,
            CancellationToken cancellationToken)
        {
            var status = new ResultStatus();
            if (LoadStaticException != null)
            {
                status.SetException(LoadStaticException);
                return Task.FromResult(status);
            }

            try
            {
                if (productionOptions == null)
                    throw new ArgumentException("ProductionOptions");
                productionOptions.ValidateProperties();
            }
            catch (Exception ex)
            {
                status.SetException(ex, null);
                return Task.FromResult(status);
            }

            // The token is stored on the options so each FileHandlerOptions built below receives
            // it.
            productionOptions.CancelToken = cancellationToken;
            Task<ResultStatus> rs = CancellableImagingOperation(status, productionOptions);
            // This runs once the operation reaches its first await, while conversion is still in
            // progress.
            GC.Collect();

            return rs;
        }

        private async Task<ResultStatus> CancellableImagingOperation(ResultStatus status, ProductionOptions options)
        {
            try
            {
                // The passed-in status is discarded, and a new one collects any exception from the
                // converters.
                status = new ResultStatus();

                foreach (var file in options.SourceFiles)
                {
                    // Each working file gets a fresh GUID name in the target directory, with the
                    // extension mapped from the source, so two sources with the same name never
                    // collide.
                    var fho = new FileHandlerOptions(file, GenerateConvertedFilePath(options.TargetFileOptions.Path, GetConvertedExtension(file)),
                        options.TargetFileOptions.TimeZoneId,
                        options.TargetFileOptions.Passwords,
                        options.TargetFileOptions.PowerPointImagingType,
                        options.CancelToken);

                    var converter = FileHandlerFactory.Get(fho);

                    // Converters run one at a time; an exception or cancellation from any of them
                    // stops the loop and skips production.
                    await Task.Run(() => { converter.Execute(); });

                    // Keep track of working files for post proc clean up
                    options.WorkingFilePaths.Add(new WorkingFileItem(fho.TargetFile, fho.DeleteOnClose));
                }

                // Working files were added in SourceFiles order, and ProduceHandler relies on this
                // when it pairs WorkingFilePaths[i] with SourceFiles[i].
                status = await Task.Run(() => ProduceHandler.Execute(options));

                // ProduceHandler reports failures through the description, so a description
                // mentioning "canceled" becomes the cancel status.
                if (status.Description != null && status.Description.Contains("canceled"))
                {
                    status.SetCancelStatus();
                }
            }
            catch (Exception e)
            {
                // A thread abort inside an AggregateException and an OperationCanceledException
                // both become Cancelled, with the exception message appended; anything else
                // becomes a failed status.
                if (e is AggregateException ae && ae.InnerExceptions.Count > 0 && ae.InnerExceptions.Any(ie => ie is ThreadAbortException) ||
                    e is OperationCanceledException)
                    status.SetStatus(ErrorCodes.Cancelled, "Task Cancelled.\n" + e.Message);
                else
                    status.SetException(e, null);
            }

            return status;
        }

        /// <summary>
        /// Retrieves the expected output extension based on the mapping configuration
        /// </summary>
        /// <param name="file">File to check for output extension</param>
        /// <returns>Expected extension</returns>
        private static string GetConvertedExtension(string file)
        {
            var ext = FilePathHelpers.GetFileExtension(file);
            try
            {
                // Takes the first mapping whose Mappings contain the extension, ignoring case;
                // with no match, FirstOrDefault yields a default pair whose Value is null.
                var mapping = FileMappings.FirstOrDefault(l => l.Value.Mappings.FirstOrDefault(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase)) != null);

                // For example, extension "docx" listed in a mapping with SetExtension "pdf"
                // returns "pdf", while a null SetExtension keeps "docx".
                return mapping.Value.SetExtension ?? ext;
            }
            catch (Exception)
            {
                // The null reference from an unmatched extension, or any other failure above, is
                // replaced by this message.
                throw new Exception("File Type Not Supported");
            }
        }

        /// <summary>
        /// Generates a file path based on a unique filename and the target directory 
        /// </summary>
        /// <param name="targetDir">The target directory</param>
        /// <param name="extension">The file extension for the new file</param>
        /// <returns>Full file path</returns>
        public static string GenerateConvertedFilePath(string targetDir, string extension)
        {
            // The "D" format writes the GUID as 32 hex digits in hyphenated groups, so "C:\out"
            // with "pdf" gives "C:\out\" followed by that GUID and ".pdf".
            return Path.Combine(targetDir, $"{Guid.NewGuid():D}.{extension}");
        }
    }
}
