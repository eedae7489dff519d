using Vintasoft.Imaging;
using Production.Imaging.Producers;
using Production.Imaging.Common.Models;
using System;
using System.IO;
using System.Collections.Generic;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Results;
using Production.Imaging.Helpers;
using Vintasoft.Imaging.Pdf;

namespace Production.Imaging
{
    /// <summary>
    /// Handles the conversions from the Vintasoft output to the user's requested output.
    /// </summary>
    internal class ProduceHandler
    {
        /// <summary>
        /// Static and not synchronized. The handler is attached once per process and is never
        /// detached.
        /// </summary>
        private static bool subscribedToAuthRequestEvent;

        /// <summary>
        /// Passwords of the latest call, read by the attached handler.
        /// </summary>
        private static ICollection<string> authenticatePasswords;

        /// <summary>
        /// Determine the output converter and execute.
        /// </summary>
        /// <param name="options">The complete options that describe the conversion</param>
        /// <returns>Status of the process</returns>
        public static ResultStatus Execute(ProductionOptions options)
        {
            var status = new ResultStatus();
            var imageCollection = new ImageCollection();
            var foundFileStreams = new List<FileStream>();
            IProducer producer = null;
            WorkingFileItem workingFile = null;
            string originalSourceFile = null;
            FileStream fileStream = null;

            try
            {
                var targetOptions = options.TargetFileOptions;
                var passwords = targetOptions.Passwords;
                authenticatePasswords = passwords;

                // The first call that has passwords attaches the handler. Its lambda reads the
                // passwords of the latest call.
                if (!subscribedToAuthRequestEvent && passwords != null && passwords.Count > 0)
                {
                    PdfDocumentController.AuthenticateRequest +=
                        (sender, e) =>
                        PdfDocumentController_AuthenticateRequest(sender, e, authenticatePasswords);
                    subscribedToAuthRequestEvent = true;
                }

                for (int i = 0; i < options.WorkingFilePaths.Count; i++)
                {
                    workingFile = options.WorkingFilePaths[i];
                    // SourceFiles and WorkingFilePaths are read by the same index.
                    // ProductionManager adds one working file per source, in order.
                    originalSourceFile = options.SourceFiles[i];

                    // FileShare.None blocks other access while producing. DeleteOnClose removes
                    // the temporary converted file once the stream closes.
                    fileStream = new FileStream(path: workingFile.Path,
                        mode: FileMode.Open,
                        access: FileAccess.Read,
                        share: FileShare.None,
                        bufferSize: 4096,
                        options: workingFile.DeleteOnClose ? FileOptions.DeleteOnClose : FileOptions.None);

                    // Kept so the finally block closes every stream, including those opened before
                    // a failure.
                    foundFileStreams.Add(fileStream);

                    // disposeEncapsulatedObjects is false, so closing the streams stays with the
                    // finally block.
                    imageCollection.Add(stream: fileStream,
                        disposeEncapsulatedObjects: false);
                }

                if (targetOptions.FileType == TargetFileTypes.Pdf)
                {
                    producer = new PdfProducer(options, imageCollection);
                }

                else if (targetOptions.FileType == TargetFileTypes.Tif)
                {
                    producer = new TiffProducer(options, imageCollection);
                }

                else if (targetOptions.FileType == TargetFileTypes.Jpeg)
                {
                    producer = new JpegProducer(options, imageCollection);
                }

                else
                    throw new Exception("Unknown target file type");

                producer.Run();
            }
            catch (Exception ex)
            {
                // Only the last opened file is checked, since fileStream and originalSourceFile
                // hold the file from the latest loop pass.
                if (fileStream != null && IsFileEncrypted(originalSourceFile, fileStream))
                    status.SetException(ex, "File is encrypted.");
                else
                    status.SetException(ex);
            }
            finally
            {
                status.Production = options.ProductionResults;
                // Images are disposed before their streams are closed. Closing a stream may delete
                // its working file.
                imageCollection.ClearAndDisposeItems();
                imageCollection.Dispose();
                foreach (var item in foundFileStreams)
                {
                    item?.Close();
                    item?.Dispose();
                }
                producer?.Dispose();
            }

            return status;
        }

        /// <summary>
        /// Determines whether the specified file is encrypted
        /// </summary>
        /// <param name="originalSourceFile">Original source file</param>
        /// <param name="fileStream">Document file stream</param>
        private static bool IsFileEncrypted(string originalSourceFile, FileStream fileStream)
        {
            try
            {
                // Only a .pdf source is checked. Any failure while opening is reported as not
                // encrypted.
                if (FilePathHelpers.GetFileExtension(originalSourceFile).Equals("pdf", StringComparison.OrdinalIgnoreCase))
                    return new PdfDocument(fileStream).IsEncrypted;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Decrypts the PDF document.
        /// </summary>
        /// <param name="sender">A source of event.</param>
        /// <param name="e">An instance of <see cref="PdfDocumentEventArgs"/> containing an event data.</param>
        private static void PdfDocumentController_AuthenticateRequest(object sender, PdfDocumentEventArgs e, System.Collections.Generic.ICollection<string> passwords)
        {
            // Raised by Vintasoft when a PDF needs a password. The helper tries the supplied
            // passwords.
            Helpers.DecryptorBase.DecryptPdfDocument(e.Document, passwords);
        }
    }
}
