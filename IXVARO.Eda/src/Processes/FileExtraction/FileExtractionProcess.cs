/*
 * Drains this agent's file-cache queue, turning each inventory item into a file on disk and
 * registering it in the extracted-files store. ExecuteProcess clears a per-agent temp folder and
 * runs store maintenance, then pulls queue items one at a time. ExtractFile decides how each file
 * is produced and runs on a worker task bounded by the case's CacheFileTimeout. A failure on one
 * item is logged against that item and the loop moves on, while a failure outside an item's own
 * handling aborts the whole run. The temp folder is cleared again at the end in either case.
 */
using EdaException = IXVARO.Eda.EdaProcessAbortException;
using IXVARO.Eda.Processes.Export;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using System;
using System.IO;
using System.Threading.Tasks;
using IXVARO.EdaCommon;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Dps.Mail;
using IXVARO.Dps.Mail.Meta;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.FileExtraction
{
    public class FileExtractionProcess : ProcessBase
    {
        /// <summary>
        /// Carries the extracted file's location and the name offered for download from ExtractFile
        /// to AddFileToCache.
        /// </summary>
        public class ExtractionResult
        {
            public string FilePath { get; set; }
            public string DownloadFileTitle { get; set; }
        }

        /// <summary>
        /// Items larger than this, int.MaxValue bytes (just under 2 GB), are rejected before any
        /// extraction is attempted.
        /// </summary>
        public const long MaxDocumentStorageSize = int.MaxValue;

        protected override Activities Activity => Activities.StoreCache;
        /// <summary>
        /// Virtual so a subclass can read a different queue; ExecuteProcess passes it to
        /// IterateQueueItems.
        /// </summary>
        protected virtual IXVARO.EdaData.Processes ProcessType => IXVARO.EdaData.Processes.FileCache;

        public FileExtractionProcess(Models.IEdaCase edaCase, ProcessConfig config) 
            : base(edaCase, config, false) { }

        protected override void ExecuteProcess()
        {
            InventoryItem currentItem;
            bool exceptionEncountered = false;

            // The folder name is the agent UID made safe for Windows file names, so each agent UID
            // gets its own folder under the shared temp root.
            var tempPath = Path.Combine(PathUtils.GetTempPath("EdaCacheExtractionTemp"), this.Config.AgentUid.ToSafeWindowsFileName("_"));
            // Clears leftovers from an earlier run before the extractor starts writing into the
            // folder.
            FlushTemp(tempPath);
            PerformMaintenance();
            IProcessQueueModel processQueue = EdaCase.ProcessQueueModel;
            IExtractedFilesModel fileWriter = EdaCase.ExtractedFilesModel;
            
            using (FileExtractor extractor = new FileExtractor(EdaCase, tempPath))
            {
                currentItem = null;
                try
                {
                    // currentItem is kept outside the loop so the outer handler can still record a
                    // failed attempt for the item being worked on.
                    foreach (InventoryItem item in processQueue.IterateQueueItems(this.Config.AgentUid, ProcessType, 0))
                    {
                        currentItem = item;
                        try
                        {
                            //if we've tried too many times 
                            if (currentItem.ProcessQueueItem.Attempts > EdaCase.Properties.MaxAgentAttempts)
                            {
                                // Example: with MaxAgentAttempts 3, an item on its fourth attempt
                                // is retired with an error instead of being extracted again.
                                TooManyAttempts(currentItem, processQueue);
                                continue;
                            }

                            if (currentItem.Size > MaxDocumentStorageSize)
                            {
                                throw new Exception("File cannot be extracted, it exceeds the 2GB file limit");
                            }

                            // Extraction runs on a separate task so the wait below can give up
                            // after CacheFileTimeout seconds; for example, 300 gives each item up
                            // to five minutes.
                            Task<ExtractionResult> task = System.Threading.Tasks.Task.Factory.StartNew(() => ExtractFile(extractor, currentItem));
                            task.Wait(TimeSpan.FromSeconds(EdaCase.Properties.CacheFileTimeout));
                            if (task.IsFaulted)
                            {
                                // Flatten collapses nested AggregateExceptions, and the inner
                                // catch logs the resulting message against the item.
                                throw task.Exception.Flatten();
                            }
                            // Wait returned without the task finishing, so the timeout elapsed;
                            // the item is recorded as failed and the loop continues.
                            if (!task.IsCompleted)
                            {
                                throw new TimeoutException($"The extraction process exceeded its configured timeout of {EdaCase.Properties.CacheFileTimeout} seconds,");
                            }

                            ExtractionResult result = task.Result;
                            // Guards against registering a cache entry whose path has no file
                            // behind it.
                            if (!result.FilePath.Exists())
                            {
                                throw new FileNotFoundException("Failed to locate extracted file.", result.FilePath);
                            }

                            fileWriter.AddFileToCache(currentItem.Id, result.FilePath, result.DownloadFileTitle, currentItem.Size);
                        }
                        catch (Exception ex)
                        {
                            // Per-item errors are stored on the item and logged, then swallowed so
                            // the next item is still processed.
                            fileWriter.LogAsError(currentItem.Id, ex.Message);
                            // LogCommonStartupInfo is written only on the first error of the run,
                            // so later errors do not repeat it.
                            if (!exceptionEncountered)
                            {
                                LogCommonStartupInfo();
                                exceptionEncountered = true;
                            }
                            Log.Error(ex.ToLogMessage(20));
                        }
                        finally
                        {
                            // Runs after success, failure and skip alike.
                            processQueue.Dequeue(currentItem.ProcessQueueItem.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    //something broken with our apparatus, fail out completely
                    if (currentItem != null)
                    {
                        // Records the failure on the last item taken, which may be the one that
                        // was in progress.
                        processQueue.LogFailedAttempt(currentItem.ProcessQueueItem.Id, ex.ToString());
                    }
                    if (!exceptionEncountered)
                    {
                        this.LogCommonStartupInfo();
                    }
                    Log.Critical(ex.ToLogMessage(20));
                    // Rethrown as the process abort exception so the caller sees the whole run
                    // failed; the finally below still clears the temp folder.
                    throw new EdaException("Failure in file extraction process", ex);
                }
                finally
                {
                    FlushTemp(tempPath);
                }
            }
        }

        /// <summary>
        /// Maintenance failures are ignored so they never stop extraction.
        /// </summary>
        private void PerformMaintenance()
        {
            try
            {
                EdaCase.ExtractedFilesModel.PerformMaintenance();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Items with Lvl 0 use the path from GetFullPath as is, Lotus Notes items are rendered to
        /// HTML with their email metadata, and everything else goes through the extractor.
        /// </summary>
        private ExtractionResult ExtractFile(FileExtractor extractor, InventoryItem item)
        {
            ExtractionResult result = new ExtractionResult
            {
                DownloadFileTitle = item.Filename.ToSafeWindowsFileName("_")
            };
            if (item.Lvl == 0)
            {
                result.FilePath = item.GetFullPath(EdaCase);
            }
            else if(item.FileCat == (int)IXVARO.FileIdentification.FileCategory.LotusNotesItem)
            {
                MessageContent content = extractor.ExtractMessageContent(item);
                PopulateStandardEmailMetadata(item.Id, content);
                result.FilePath = extractor.SaveMessageContent(content, MessageFormats.Html, false);
                // The download title keeps its base name but takes a .htm extension to match the
                // HTML content.
                result.DownloadFileTitle = result.DownloadFileTitle.StripExtension() + ".htm";
            }
            else
            {
                result.FilePath = extractor.ExtractFile(item);
            }
            return result;
        }

        /// <summary>
        /// Copies the case's basic email fields onto the content before it is saved; if no email
        /// record exists for the item, the content's metadata is left as it was.
        /// </summary>
        private void PopulateStandardEmailMetadata(int inventoryId, MessageContent target)
        {
            var email = EdaCase.EmailModel.GetBasicEmailInfoForInventoryItem(inventoryId);
            if (email != null)
            {
                target.StandardMetadata = new Standard
                {
                    From = email.From,
                    Subject = email.Subject,
                    Sent = email.Sent,
                    To = email.To,
                    Cc = email.Cc,
                    Bcc = email.Bcc,
                    Attachments = email.Attachments
                };
            }
        }

        /// <summary>
        /// Deletes the folder and everything in it; any failure, including a folder that does not
        /// exist yet, is ignored.
        /// </summary>
        private static void FlushTemp(string directory)
        {
            try
            {
                Directory.Delete(directory, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Retires an item that has used up its attempts, storing its last recorded error message
        /// or, when there is none, a generic message naming the limit.
        /// </summary>
        private void TooManyAttempts(InventoryItem currentItem, IProcessQueueModel processQueue)
        {
            processQueue.Dequeue(currentItem.ProcessQueueItem.Id);
            if (!string.IsNullOrEmpty(currentItem.ProcessQueueItem.ErrorMessage))
            {
                EdaCase.ExtractedFilesModel.LogAsError(currentItem.Id, currentItem.ProcessQueueItem.ErrorMessage);
            }
            else
            {
                EdaCase.ExtractedFilesModel.LogAsError(currentItem.Id, $"Unkown failure, max attempts {EdaCase.Properties.MaxAgentAttempts} was exceeed");
            }
        }
    }
}
