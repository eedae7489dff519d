/*
 * Runs OCR on one case inventory item at a time and records the result or the failure in the case.
 * For a top-level item, OcrInventoryItem reads the file from disk and copies long paths into a
 * temp folder; an embedded item is extracted from its container first. The input may then be
 * decrypted before it goes to the OCR provider, and the output is checked and committed as the
 * item's OCR content, which can also queue language identification. The provider reports progress
 * and completion through events, and their handlers set DocFinished and _lastException, which
 * ExtractContentFromImage reads after recognition. Failures are stored as case exceptions and
 * rethrown, and temporary files and the per-instance temp folder are removed on completion and on
 * disposal.
 */
using IXVARO.Dps.Content;
using IXVARO.Dps.Decryption;
using VELMELIA.Logging;
using IXVARO.Eda.Config;
using IXVARO.Eda.Processes.Export;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Models;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IXVARO.Eda.Processes.Ocr;
using ActivityType = IXVARO.EdaData.Activities;
using ProcessType = IXVARO.EdaData.Processes;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Util
{
    /// <summary>
    /// Holds one OCR provider and one lazily created file extractor for its lifetime. Per-document
    /// state (timings, DocFinished, Cancel, _lastException) is kept in fields that are reset at the
    /// start of each OcrInventoryItem call.
    /// </summary>
    public class DpsOcrServer : IDisposable
    {
        #region Fields/Constants

        /// <summary>
        /// DocFinishedHandler sets this when the engine reports an error. It is cleared before each
        /// recognition, and ExtractContentFromImage throws it afterwards.
        /// </summary>
        private OcrException _lastException;

        private IXVARO.Dps.Content.OcrContentProvider _ocrProvider;

        /// <summary>
        /// Created on the first OcrInventoryItem call with that call's case and TempDir, then
        /// reused for every later item.
        /// </summary>
        private FileExtractor _fileExtractor;

        private string _tempDir;
        /// <summary>
        /// Lazily set to a new GUID-named subfolder of the shared OCR temp directory, so each
        /// instance gets its own folder. Long-path copies and decrypted copies are written here,
        /// the extractor receives it, and Dispose deletes it.
        /// </summary>
        public string TempDir
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_tempDir))
                {
                    _tempDir = Path.Combine(IXVARO.EdaCommon.Paths.EdaOcrTempDir, Guid.NewGuid().ToString());
                }
                return _tempDir;
            }
            set
            {
                _tempDir = value;
            }
        }

        public const string OcrError_FileEncrypted = "File is encrypted or protected";

        public const string OcrError_NoContent = "Insufficient OCR content was recognized for document";

        /// <summary>
        /// Messages that mark a document as one that cannot be OCRed, as opposed to an error;
        /// GetExceptionType compares ex.Message against these exactly.
        /// </summary>
        private static HashSet<string> CannotOcrExceptionMessages = new HashSet<string>()
        {
            OcrError_FileEncrypted,
            OcrError_NoContent
        };

        #endregion

        #region Events

        /// <summary>
        /// OcrProgressHandler forwards the provider's progress percentage here; null means nobody
        /// is listening.
        /// </summary>
        public Action<int> OcrProgress { get; set; }

        /// <summary>
        /// DocFinishedHandler sets this to true; it is reset for each item and polled by
        /// ExtractContentFromImage.
        /// </summary>
        public bool DocFinished { get; private set; }

        /// <summary>
        /// Set by CancelRecognition and reset for each item; if it is true after recognition, the
        /// output is neither validated nor committed.
        /// </summary>
        public bool Cancel { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Filled once by the static constructor, wrapping each configuration the provider offers.
        /// </summary>
        public static IEnumerable<EdaOcrConfiguration> AvailableConfigurations { get; private set; }

        public EdaOcrConfiguration Configuration
        {
            get
            {
                // Each get wraps the provider's active configuration in a new object.
                return new EdaOcrConfiguration(_ocrProvider.ActiveConfiguration);
            }
            set
            {
                _ocrProvider.SetOcrConfiguration(value.OcrConfiguration);
            }
        }

        /// <summary>
        /// Total time required to OCR the last file on which the <see cref="OcrInventoryItem"/> method was called.
        /// </summary>
        public TimeSpan LastDocumentTotalTime { get; private set; }

        /// <summary>
        /// Total time spent acutally OCR'ing the last file on which the <see cref="OcrInventoryItem"/> method was called.
        /// </summary>
        public TimeSpan LastDocumentOcrTime { get; private set; }

        /// <summary>
        /// Total time required to extract the last file from its container in which the <see cref="OcrInventoryItem"/> method was called.
        /// </summary>
        public TimeSpan LastDocumentExtractionTime { get; private set; }

        /// <summary>
        /// Percentage of the time to OCR the last file on which the <see cref="OcrInventoryItem"/> method was called
        /// that was spent extracting that file from its container (such as Archive like ZIP or an Email container like A PST)
        /// </summary>
        public double ExtractionOverhead
        {
            get
            {
                // Guards against division by zero before any document has been timed. Example: 200
                // ms of extraction out of 800 ms in total gives 0.25.
                if (LastDocumentTotalTime.TotalMilliseconds <= 0)
                {
                    return 0;
                }
                else
                {
                    return LastDocumentExtractionTime.TotalMilliseconds / LastDocumentTotalTime.TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the agent instance executing the OCR operation.
        /// </summary>
        public int AgentInstanceId { get; set; }
        #endregion

        #region Constructors

        static DpsOcrServer()
        {
            List<EdaOcrConfiguration> configs = new List<EdaOcrConfiguration>();
            IXVARO.Dps.Content.OcrContentProvider.OcrConfigurations.ToList().ForEach((cfg) =>  configs.Add(new EdaOcrConfiguration(cfg)));
            AvailableConfigurations = configs;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the provider exists before the
        /// configuration setter passes the value to it.
        /// </summary>
        public DpsOcrServer(EdaOcrConfiguration config) : this()
        {
            this.Configuration = config;
            LastDocumentOcrTime = TimeSpan.MinValue;
            LastDocumentExtractionTime = TimeSpan.MinValue;
        }

        public DpsOcrServer()
        {
            LastDocumentOcrTime = TimeSpan.MinValue;
            LastDocumentExtractionTime = TimeSpan.MinValue;
            this._ocrProvider = new IXVARO.Dps.Content.OcrContentProvider();
            // Handlers are attached once per instance; they drive DocFinished, _lastException and
            // OcrProgress.
            this._ocrProvider.OcrProgress += OcrProgressHandler;
            this._ocrProvider.DocFinished += DocFinishedHandler;
        }
        #endregion
        #region Public Methods

        public void CancelRecognition()
        {
            if (this._ocrProvider != null)
            {
                this._ocrProvider.CancelRecognition();
            }
            // The flag is set even when there is no provider; OcrInventoryItem checks it after
            // recognition returns.
            Cancel = true;
        }

        public void OcrInventoryItem(IEdaCase parentCase, int inventoryId, ActivityType activity, int procSessId)
        {
            // Looks the item up by id and delegates; a null result makes the overload below return
            // without doing any work.
            InventoryItem item = parentCase.InventoryItemModel.GetInventoryItem(inventoryId);
            OcrInventoryItem(parentCase, item, activity, procSessId);
        }

        public void OcrInventoryItem(IEdaCase parentCase, InventoryItem item, ActivityType activity, int procSessId)
        {
            // The extractor is created before the null check, so it exists even when no item gets
            // processed.
            if (this._fileExtractor == null)
            {
                this._fileExtractor = new FileExtractor(parentCase, this.TempDir);
            }
            if (item == null)
            {
                return;
            }

            // Resets per-document state so values from the previous item don't carry over into
            // this one.
            Cancel = false;
            DocFinished = false;
            LastDocumentTotalTime = TimeSpan.Zero;
            LastDocumentOcrTime = TimeSpan.Zero;
            LastDocumentExtractionTime = TimeSpan.Zero;
            Stopwatch mainTimer = Stopwatch.StartNew();

            // True when input is a temporary file that this method created and must delete in the
            // finally block.
            bool deleteFileOnCompletion = false;

            string ocrOutput = string.Empty;
            string input = string.Empty;
            try
            {
                // Clears the item's earlier OCR exceptions, so a retry starts with a clean record.
                parentCase.ExceptionsModel.DeleteOcrExceptions(item.Id, true);

                // If we are allegedly encrypted, and case says to skip encrypted items, do so.
                if (item.Encrypted && parentCase.Properties.OcrSkipEncryptedFiles)
                {
                    throw new IXVARO.Dps.EncryptedFileException(OcrError_FileEncrypted);
                }

                ocrOutput = OcrContentProvider.GetTempOcrFileName();

                // Level 0 items are read from their own path; items at deeper levels are first
                // extracted from their container.
                if (item.Lvl == 0)
                {
                    input = item.GetFullPath(parentCase);
                    // A long path is copied to a GUID-named file in TempDir that keeps the
                    // original extension; the copy becomes the input and is deleted at the end.
                    if (input.IsLongPath())
                    {
                        string tempSourceCopy = string.Format("{0}.{1}", Guid.NewGuid().ToString(), input.GetFileExtensionSafe());
                        tempSourceCopy = Path.Combine(this.TempDir, tempSourceCopy);
                        input.Copy(tempSourceCopy, true);
                        deleteFileOnCompletion = true;
                        input = tempSourceCopy;
                    }
                }
                else
                {
                    // Extracted files are always temporary, so they are marked for deletion at the
                    // end.
                    deleteFileOnCompletion = true;

                    Stopwatch extractionTimer = Stopwatch.StartNew();
                    try
                    {
                        input = ExtractFile(item, parentCase);
                        VELMELIA.Logging.Log.Info($"OCR-FILE-EXTRACTED: Input:{input} Output:{ocrOutput}");
                    }
                    finally
                    {
                        // Recorded in finally, so the extraction time is kept even when extraction
                        // throws.
                        LastDocumentExtractionTime = extractionTimer.Elapsed;
                    }
                }

                if (!input.Exists())
                {
                    throw new FileNotFoundException("Input file not found", input);
                }

                // For items marked as decrypted, the stored password is used to decrypt the input
                // into a new temp file. On success that copy becomes the input and the method owns
                // it; if decryption fails, the current input is OCRed as it is.
                if (item.Decrypted)
                {
                    string tempDecryptedFileName = OcrContentProvider.GetTempFileName(input, this.TempDir);
                    FileTypeIdentificationResult fileIdResult = FileIdentificationFactory.CreateFileIdentificationProvider().IdentifyFileType(item.FileType);
                    if (new DecryptionProvider().GetDecryptionFormat((FileCategory)item.FileCat, item.FileType, fileIdResult.OfficeCategory).TryDecryptToFile(input, item.Password, tempDecryptedFileName))
                    {
                        VELMELIA.Logging.Log.Info("OCR-FILE-DECRYPTED: " + input);
                        
                        // Only a temp file that this method created is removed here; an original
                        // top-level file is never deleted.
                        if (deleteFileOnCompletion && File.Exists(input))
                        {
                            File.Delete(input);
                        }

                        deleteFileOnCompletion = true;
                        input = tempDecryptedFileName;
                    }
                }

                Stopwatch ocrTimer = Stopwatch.StartNew();
                try
                {
                    ExtractContentFromImage(input, ocrOutput);
                }
                finally
                {
                    LastDocumentOcrTime = ocrTimer.Elapsed;
                }
                VELMELIA.Logging.Log.Info("OCR-Recognition: Started");
                // After cancellation the output is neither checked nor committed, and the method
                // returns normally.
                if (!Cancel)
                {
                    // Validate the OCR output
                    if (!File.Exists(ocrOutput))
                    {
                        throw new FileNotFoundException("OCR Failed. Cannot locate OCR output", ocrOutput);
                    }
                    else if (this.IsOcrOutputEmpty(ocrOutput))
                    {
                        // Output with no usable text raises the no-content message, which
                        // LogOcrException records as informational instead of as an error.
                        throw new OcrException(OcrError_NoContent, 0);
                    }

                    CommitOcrContent(parentCase, item, ocrOutput, procSessId);
                }

                VELMELIA.Logging.Log.Info("OCR-Recognition: Done");
            }
            catch (Exception ex)
            {
                // Every failure is written to the item's case record and then rethrown to the
                // caller.
                VELMELIA.Logging.Log.Info("OCR-Error: " + ex.ToLogMessage(20));
                LogOcrException(parentCase, item, ex, activity);
                throw;
            }
            finally
            {
                try
                {
                    // Cleanup runs whether OCR succeeded or not; by this point any good output has
                    // already been committed to the case.
                    if (File.Exists(ocrOutput))
                    {
                        File.Delete(ocrOutput);
                    }
                }
                catch (IOException ex)
                {
                    Log.Warning("Cleanup of OCR output failed. Detail: " + ex.Message);
                }

                if (deleteFileOnCompletion)
                {
                    try
                    {
                        File.Delete(input);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Cleanup of extracted input file failed. Detail: " + ex.Message);
                    }
                }

                // Total time covers cleanup too, so it is at least the extraction time plus the
                // OCR time.
                LastDocumentTotalTime = mainTimer.Elapsed;
            }
        }

        private void LogOcrException(IEdaCase parentCase, InventoryItem targetItem, Exception ex, ActivityType activity)
        {
            // The item is marked as failed whatever the exception type.
            parentCase.InventoryItemModel.SetOcrStatus(targetItem.Id, (int)OcrStatus.Failed);

            EdaExceptionType exType = this.GetExceptionType(ex);
            EdaExceptionCategory exceptionCategory = new EdaExceptionCategory();
            string detail = string.Empty;

            // Cannot-OCR cases are logged as informational with an empty detail; any other
            // exception is logged as an error, with the full exception text as detail.
            if (exType == EdaExceptionType.Ocr_CannotOcrDoc)
            {
                exceptionCategory = EdaExceptionCategory.Informational;
            }
            else
            {
                exceptionCategory = EdaExceptionCategory.Exception;
                detail = ex.ToString();
            }
         
            ExceptionItem exc = new ExceptionItem()
            {
                Activity = activity,
                Category = exceptionCategory,
                ExceptionType = exType,
                FileRef = targetItem.GetFullPath(parentCase),
                InventoryId = targetItem.Id,
                Message = ex.Message,
                Detail = detail,
                SourceId = targetItem.SourceId,
                AgentInstanceId = this.AgentInstanceId,
                ProcSessId = 0
            };

            parentCase.ExceptionsModel.AddException(exc);
        }

        #endregion

        #region Private methods

        private bool IsOcrOutputEmpty(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            // A file longer than 4 bytes counts as having content without being read. For 4 bytes
            // or fewer, only the first line is read, and it is empty when it is null or
            // whitespace, e.g. a file holding just a line break.
            if (fileInfo.Length > 4)
            {
                return false;
            }
            using (StreamReader sr = new StreamReader(fileName))
            {
                return string.IsNullOrWhiteSpace(sr.ReadLine());
            }
        }

        private EdaExceptionType GetExceptionType(Exception ex)
        {
            // Classification rests on exact message text, so rewording the constants above changes
            // how exceptions are categorized.
            if(CannotOcrExceptionMessages.Contains(ex.Message))
            {
                return EdaExceptionType.Ocr_CannotOcrDoc;
            }
            else
            {
                return EdaExceptionType.Ocr_Error;
            }
        }

        private void CommitOcrContent(IEdaCase parentCase, InventoryItem targetItem, string outputFile, int procSessId)
        {
            // Updates only when the output file exists; OcrInventoryItem has already checked this
            // before calling.
            if (File.Exists(outputFile))
            {
                parentCase.InventoryItemModel.UpdateOcrContent(targetItem.Id, outputFile, procSessId);

                if (parentCase.Properties.LanguageRecognitionEnabled)
                {
                    this.QueueLanguageRecognition(parentCase, targetItem.Id,procSessId);
                }
            }
        }
        

        /// <summary>
        /// Starts recognition, then waits in a way that depends on the engine. For Intsig it sleeps
        /// in 50 ms steps until the finished event sets DocFinished. For HP, if the event hasn't
        /// fired, it calls the engine a second time. An error stored by the event handler is then
        /// thrown here.
        /// </summary>
        private void ExtractContentFromImage(string inputFile, string outputFile)
        {
            _lastException = null;
            _ocrProvider.FromFile(inputFile, outputFile);

            if (_ocrProvider.ActiveConfiguration.EngineId == OcrEngines.Intsig)
            {
                do
                {
                    Thread.Sleep(50);
                }
                while (!DocFinished);
            }
            else if (_ocrProvider.ActiveConfiguration.EngineId == OcrEngines.HP)
            {
                // Sometimes the OCR call returns without executing the DocFinished event.
                // This block approaches this issue by substituting the check for DocFinished
                // with a second call to the OCR engine. This call should terminate immediately. 
                if (!DocFinished)
                    _ocrProvider.FromFile(inputFile, outputFile);
            }

            if (_lastException != null)
            {
                throw _lastException;
            }
        }

        private string ExtractFile(InventoryItem inventoryItem, IEdaCase parentCase)
        {
            // Any failure becomes a FileNotFoundException that names the item's path and carries
            // the original exception as the inner one. Disk-full errors are the exception: they
            // propagate unchanged.
            try
            {
                if (inventoryItem.Lvl == 0)
                {
                    throw new ArgumentException("Cannot request embedded extraction from an item that is not embedded.");
                }

                // The extracted file gets a unique name generated from the item's file name.
                this._fileExtractor.OutputFileTitle = IXVARO.Dps.ExpanderBase.GenerateUniqueFileName(inventoryItem.Filename);
                string tempFile = this._fileExtractor.ExtractFile(inventoryItem);

                // Resets attributes to Normal, so the later File.Delete of this temp input isn't
                // blocked by a read-only attribute.
                File.SetAttributes(tempFile, FileAttributes.Normal);
                return tempFile;
            }
            catch (Exception ex)
            {
                // Handle disk full exception.
                if (OcrProcessor.DiskFullException(ex)) throw;

                // Otherwise, throw generic extraction exception and include the inner exception.
                throw new FileNotFoundException("Failed to extract embedded item for input to OCR engine", inventoryItem.GetFullPath(parentCase), ex);
            }
        }

        private void QueueLanguageRecognition(IEdaCase parentCase, int inventoryId, int PocSessId)
        {
            parentCase.ProcessQueueModel.EnqueueSingle(inventoryId, ProcessType.LanguageIdentification, PocSessId);
        }

        #region Connectors/Handlers

        private void OcrProgressHandler(int pct)
        {
            if (this.OcrProgress != null)
            {
                this.OcrProgress(pct);
            }
        }

        private void DocFinishedHandler(int errorCode, string errorMessage)
        {
            // Codes 0 and -1, and the user-cancel message, are not treated as errors; any other
            // code is stored for ExtractContentFromImage to throw. DocFinished is set in every
            // case.
            if (errorCode != 0 && errorCode != -1 && errorMessage != "Recognition process was cancelled by user")
            {
                _lastException = new OcrException(errorMessage, errorCode);
            }
            DocFinished = true;
        }
        #endregion

        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DpsOcrServer()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Resources are released only on the Dispose() path; the finalizer path does nothing.
            // Deleting the temp folder is best effort, and any failure is swallowed.
            if(disposing)
            {
                if (this._ocrProvider != null)
                {
                    this._ocrProvider.Dispose();
                    this._ocrProvider = null;
                }

                if (this._fileExtractor != null)
                {
                    this._fileExtractor.Dispose();
                    this._fileExtractor = null;
                }

                try
                {
                    if (Directory.Exists(this.TempDir))
                    {
                        Directory.Delete(this.TempDir, true);
                    }
                }
                catch { }
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the OCR engine's numeric error code along with its message; DocFinishedHandler and
    /// the no-content check create it.
    /// </summary>
    [Serializable]
    class OcrException : Exception
    {
        public int ErrorCode { get; set; }
        public OcrException(string message, int errorCode) : this(message, errorCode, null)
        {
        }

        public OcrException(string message, int errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
        protected OcrException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
