/*
 * Writes near-native imaging results into an IXVARO case one batch at a time and remembers the
 * failed items. The constructor opens the case from its project INI and fixes the color type,
 * output extension, placeholder image and image volume that every batch uses. PopulateIxvaro
 * resets each document's fields, replaces its pages with the converted files or the placeholder,
 * and moves those files into the image archive. A call with no items saves this agent's failures
 * to its own JSON file. GenerateLogViewerCsvFile later merges the session's agent files into one
 * CSV and deletes them.
 */
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Pages;
using IXVARO.IxvaroInterop.Volume;
using NearNativeImagingContract.DataObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.EdaCommon;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IxvaroPage = IXVARO.IxvaroInterop.Pages.Page;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Imaging
{
    /// <summary>
    /// Writes near-native imaging results into the IXVARO case and gathers per-document errors for the
    /// Log Viewer CSV.
    /// </summary>
    internal class IxvaroNearNativeManager
    {
        /// <summary>
        /// The per-agent JSON name holds the session Id, agent uid and agent instance id, so agents
        /// of one session write separate files.
        /// </summary>
        private const string LogViewerAgentFileFormat = "LogViewer_{0}_{1}_{2}.json";
        /// <summary>
        /// Matches every agent file whose name starts with the session Id; these files are merged
        /// into the CSV.
        /// </summary>
        private const string LogViewerAgentFileSearchPattern = "LogViewer_{0}*.json";
        /// <summary>
        /// The escaped apostrophes appear literally, so the hour, minute and second are separated
        /// by ' characters, followed by the AM/PM designator and then the machine name.
        /// </summary>
        private const string LogViewerCsvFileFormat = @"{0:yyyy-MM-dd_hh\'mm\'ss\'tt}_{1}.csv";
        /// <summary>
        /// This folder is relative to the case home directory, and both the save and the generate
        /// steps create it on demand.
        /// </summary>
        private const string LogViewerDirectory = @"$Logs\TurboImager";
        private const string NearNativeConversion = "Near Native Conversion";
        /// <summary>
        /// The output extension is appended in the constructor, so one placeholder per output type
        /// is looked up in the IXVARO install folder; if that file is missing, MoveFile only logs
        /// an error.
        /// </summary>
        private const string NoNearNativeImageFileName = "NoNearNativeImage.";
        private readonly IxvaroPage.ColorType colorType;
        private readonly string imageExtension;
        /// <summary>
        /// Single-entry file list passed to AddPages for every document that has no converted
        /// files.
        /// </summary>
        private readonly List<string> imagePlaceholder;
        private readonly IxvaroCase ixvaroCase;
        private readonly Volume ixvaroVolume;
        /// <summary>
        /// Holds the failed items gathered by PopulateIxvaro across all batches;
        /// GenerateLogViewerCsvFile adds the entries loaded from the agent files to it.
        /// </summary>
        private readonly List<LogViewerEntry> logViewerList;

        public IxvaroNearNativeManager(IEdaCase parentCase, IImagingSession imagingSession)
        {
            if (imagingSession == null) throw new ArgumentNullException("imagingSession");

            // The case home dir ends in \$EdaCase; removing that suffix gives the IXVARO project
            // folder that holds the INI.
            var ixvaroProjectIniPath = parentCase.EdaEnvironment.CaseListings.GetCaseListingByUuid(imagingSession.CaseIdentifier).HomeDir
                                              .StripBackslash().Replace(@"\$EdaCase", string.Empty)
                                              .CombinePathSafe(EdaCommon.IXVARONames.ProjectIniFilename);

            if (!System.IO.File.Exists(ixvaroProjectIniPath))
                throw new IxvaroIntegrationException("IXVARO case INI does not exist at [" + ixvaroProjectIniPath + "].");

            var ixvaroIntegration = new IxvaroIntegration();
            ixvaroCase = ixvaroIntegration.CaseManager.Open(ixvaroProjectIniPath, null);

            // Only BlackAndWhite maps to black-and-white pages; every other session color type
            // becomes Color.
            colorType = imagingSession.ColorType == NearNativeImagingContract.ColorType.BlackAndWhite ? IxvaroPage.ColorType.BlackAndWhite : IxvaroPage.ColorType.Color;

            // The enum name of the output type is used as the image extension for every document
            // and for the placeholder.
            imageExtension = imagingSession.OutputType.ToString();

            string placeholderPath = System.IO.Path.Combine(ixvaroIntegration.IxvaroSystemSettings.Install, NoNearNativeImageFileName + imageExtension);
            imagePlaceholder = new List<string> { placeholderPath };

            // Every populated document is pointed at this one volume.
            ixvaroVolume = ixvaroCase.Volumes.EnsureVolumeExists(ixvaroCase.ImageArchiveDirectory, ixvaroCase.ImageDirectory);

            logViewerList = new List<LogViewerEntry>();

            // The stopwatch is created stopped; PopulateIxvaro starts and stops it per batch, so
            // Elapsed adds up the time of all batches.
            PopulateIxvaroTimer = new Stopwatch();
        }

        /// <summary>
        /// Counts the documents whose pages were written; documents that are missing or throw are
        /// not counted.
        /// </summary>
        public int PopulateIxvaroCount { get; private set; }
        public Stopwatch PopulateIxvaroTimer { get; }

        /// <summary>
        /// Loads every matching agent JSON file, then writes a header, a row for a failed session
        /// and one row per failed item. Errors are logged, not thrown, and the loaded agent files
        /// are deleted whatever the outcome.
        /// </summary>
        public void GenerateLogViewerCsvFile(IImagingSession imagingSession)
        {
            if (imagingSession == null) return;

            FileInfo[] logViewerAgentFiles = null;

            try
            {
                string logViewerFolderPath = System.IO.Path.Combine(ixvaroCase.HomeDirectory, LogViewerDirectory);
                DirectoryInfo logViewerFolder = Directory.CreateDirectory(logViewerFolderPath);

                string logViewerAgentFileSearchPattern = string.Format(LogViewerAgentFileSearchPattern, imagingSession.Id);
                logViewerAgentFiles = logViewerFolder.GetFiles(logViewerAgentFileSearchPattern);
                var serializer = new JsonSerializer();

                foreach (var agentFile in logViewerAgentFiles)
                {
                    Log.Info($"Loading IXVARO Log Viewer info from [{agentFile.FullName}]");

                    // SaveAgentLogViewerInfo writes the agent files as UTF-16, so they are read
                    // with the same encoding.
                    using (var file = new System.IO.StreamReader(agentFile.FullName, Encoding.Unicode))
                    using (var reader = new JsonTextReader(file))
                        logViewerList.AddRange(serializer.Deserialize<List<LogViewerEntry>>(reader));
                }

                // Nothing is written when the session did not fail and no failed items were
                // loaded; the finally block still deletes the agent files.
                if (imagingSession.State != NearNativeImagingContract.ImagingSessionState.Failed && logViewerList.IsEmpty()) return;

                // The name comes from the session creation time and this machine, and the writer
                // does not append, so an existing CSV with the same name is overwritten.
                string logViewerCsvFile = System.IO.Path.Combine(logViewerFolderPath, string.Format(LogViewerCsvFileFormat, imagingSession.Created, Environment.MachineName));
                Log.Info($"Generating IXVARO Log Viewer CSV file [{logViewerCsvFile}] for imaging session Id: {imagingSession.Id}");

                using (var file = new StreamWriter(logViewerCsvFile, false, Encoding.Unicode))
                {
                    file.WriteLine("ErrNo, \"ID\", \"BegDoc#\", \"DocID\", \"Document\", \"Process\", \"Station\", \"ErrorMsg\", \"Folder\"");

                    var count = 1;

                    // A failed session gets its own first row with only the process name and the
                    // session error, so the item rows then start at ErrNo 2.
                    if (imagingSession.State == NearNativeImagingContract.ImagingSessionState.Failed)
                    {
                        file.WriteLine($"{count},\"{string.Empty}\",\"{string.Empty}\",\"{string.Empty}\",\"{string.Empty}\",\"{NearNativeConversion}\",\"{string.Empty}\",\"{imagingSession.ErrorMessage}\",\"{string.Empty}\"");
                        count++;
                    }

                    // Entries arrive grouped by agent file; sorting puts them in item Id order
                    // before they are numbered.
                    logViewerList.Sort((viewerEntry, otherEntry) => viewerEntry.CompareTo(otherEntry));

                    foreach (var logViewerEntry in logViewerList)
                    {
                        // The Document column joins the running number and the extension: ErrNo 3
                        // with DocExt PDF gives 003-PDF.
                        file.WriteLine($"{count},\"{logViewerEntry.IxvaroId}\",\"{logViewerEntry.BegDocNum}\",\"{logViewerEntry.DocId}\",\"{count.ToString("000-") + logViewerEntry.DocExt}\",\"{NearNativeConversion}\",\"{logViewerEntry.Station}\",\"{logViewerEntry.ErrorMsg}\",\"{logViewerEntry.Folder}\"");
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to generate IXVARO Log Viewer CSV file. Error: " + ex.ToLogMessage());
            }
            finally
            {
                // The list is null only when a failure happened before the file search; otherwise
                // the agent files are removed even if reading or writing failed, so a later run
                // will not merge them again.
                if (logViewerAgentFiles != null)
                {
                    foreach (var agentFile in logViewerAgentFiles)
                        agentFile.FullName.TryDelete();
                }
            }
        }

        /// <summary>
        /// Writes one batch of results. A null or empty item list marks the end of this agent's
        /// work: the method then saves the collected failures, logs the totals and returns.
        /// </summary>
        public void PopulateIxvaro(IReadOnlyCollection<IImagingItem> items, IImagingSession imagingSession,
                                string agentUid, int agentInstanceId)
        {
            if (items.IsNullOrEmpty())
            {
                SaveAgentLogViewerInfo(imagingSession, agentUid, agentInstanceId);
                Log.Info($"Total documents populated in IXVARO by this agent: {PopulateIxvaroCount} in {PopulateIxvaroTimer.Elapsed}");
                return;
            }

            // Start resumes the stopwatch rather than resetting it, so the time adds up across
            // batches.
            PopulateIxvaroTimer.Start();

            foreach (var imagingItem in items)
            {
                ConcreteIxvaroDocument ixvaroDoc = null;

                try
                {
                    ixvaroDoc = ixvaroCase.Documents.GetDocumentByGuid(imagingItem.DocumentIdentifier);

                    if (ixvaroDoc == null)
                    {
                        Log.Error("IXVARO document does not exist. GUID: " + imagingItem.DocumentIdentifier);
                        // A missing document is logged and skipped; it is neither counted nor
                        // added to the failure list.
                        continue;
                    }

                    // These assignments reset the document for a new image set: the flags are
                    // cleared, the text status is set to N, and the shared volume is assigned.
                    ixvaroDoc.ImageExt = imageExtension;
                    ixvaroDoc.BatchStation = agentUid;
                    ixvaroDoc.HasAnnotations = false;
                    ixvaroDoc.HasRedaction = false;
                    ixvaroDoc.HasPageLimit = false;
                    ixvaroDoc.TextPStatus = "N";
                    ixvaroDoc.PrintJobName = null;
                    ixvaroDoc.Volume = ixvaroVolume.Path;

                    // A blank item error clears the document error only when one was already set;
                    // see UpdateIxvaroDocErrorMessage.
                    UpdateIxvaroDocErrorMessage(ixvaroDoc, imagingItem.ErrorMessage);

                    var isImagePlaceholder = false;
                    // The old pages are deleted first so that the new pages replace the document's
                    // image set instead of adding to it.
                    ixvaroDoc.Pages.DeletePages(ixvaroDoc.Id, ixvaroCase.ImageArchiveDirectory);

                    List<string> fileList;
                    if (imagingItem.FileList.IsNullOrEmpty())
                    {
                        // With no converted files, the document gets one placeholder page and
                        // status P.
                        ixvaroDoc.TiffStatus = "P";
                        fileList = imagePlaceholder;
                        ixvaroDoc.Pages.AddPages(1, fileList, source: IxvaroPage.Source.NearNativeConversion, colorType: colorType);
                        isImagePlaceholder = true;
                    }
                    else
                    {
                        // A failed item that still produced files keeps its pages but is marked E;
                        // any other item is marked C.
                        ixvaroDoc.TiffStatus = imagingItem.ItemState == NearNativeImagingContract.ImagingItemState.Fail ? "E" : "C";
                        // The file list must support indexing by page number below, so an existing
                        // List<string> is reused and any other sequence is copied.
                        fileList = imagingItem.FileList as List<string> ?? imagingItem.FileList.ToList();
                        ixvaroDoc.Pages.AddPages(imagingItem.TotalPages, fileList, source: IxvaroPage.Source.NearNativeConversion, colorType: colorType);
                    }

                    // The document is saved before the file moves, which use each page's
                    // Image.Path as the path relative to the image archive.
                    ixvaroCase.Documents.Update(ixvaroDoc, true);

                    // Pages with a blank image path are skipped. Page numbers are 1-based, so page
                    // 2 takes fileList[1].
                    foreach (var page in ixvaroDoc.Pages.Where(p => !string.IsNullOrWhiteSpace(p.Image.Path)))
                    {
                        var sourcePath = fileList[page.PageNumber - 1];
                        var destinationPath = System.IO.Path.Combine(ixvaroCase.ImageArchiveDirectory, page.Image.Path);

                        // Placeholder pages are copied rather than moved, because the same
                        // placeholder file serves every document that has no files.
                        MoveFile(imagingItem.DocumentIdentifier, page.PageNumber, sourcePath, destinationPath, isImagePlaceholder);
                    }

                    // The count is raised only after all moves; a throw before this point leaves
                    // it unchanged.
                    PopulateIxvaroCount++;

                    // Only failed items become Log Viewer entries, and they stay in memory until
                    // SaveAgentLogViewerInfo writes them.
                    if (imagingItem.ItemState == NearNativeImagingContract.ImagingItemState.Fail)
                        logViewerList.Add(new LogViewerEntry
                        {
                            BegDocNum = ixvaroDoc.BegDocNum,
                            DocExt = ixvaroDoc.DocExt.ToUpper(),
                            DocId = ixvaroDoc.DocID,
                            ErrorMsg = imagingItem.ErrorMessage,
                            Folder = ixvaroDoc.RecordPath,
                            ImagingItemId = imagingItem.Id,
                            IxvaroId = ixvaroDoc.Id,
                            Station = agentUid
                        });
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to populate imaging results into IXVARO document. GUID: " + imagingItem.DocumentIdentifier + Environment.NewLine + ex.ToLogMessage());

                    // When the document was loaded, the error is recorded on it with a best-effort
                    // update; any failure there is ignored so the loop goes on to the next item.
                    if (ixvaroDoc != null)
                    {
                        try
                        {
                            UpdateIxvaroDocErrorMessage(ixvaroDoc, "Failed to populate imaging results into IXVARO document. " + ex.Message);
                            ixvaroCase.Documents.Update(ixvaroDoc, false);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }

            // The stopwatch is stopped per batch; the total is logged when the empty end-of-work
            // call arrives.
            PopulateIxvaroTimer.Stop();
            Log.Info("Batch populated in IXVARO. Completed documents: " + PopulateIxvaroCount);
        }

        /// <summary>
        /// Writes this agent's failure list as UTF-16 JSON under the case log folder and replaces
        /// any earlier file with the same session, agent and instance name. Does nothing when there
        /// is no session or no entry, and only logs errors.
        /// </summary>
        public void SaveAgentLogViewerInfo(IImagingSession imagingSession, string agentUid, int agentInstanceId)
        {
            try
            {
                if (imagingSession == null) return;

                if (logViewerList.IsEmpty()) return;

                string logViewerFolderPath = System.IO.Path.Combine(ixvaroCase.HomeDirectory, LogViewerDirectory);
                Directory.CreateDirectory(logViewerFolderPath);

                string agentFileName = string.Format(LogViewerAgentFileFormat, imagingSession.Id, agentUid, agentInstanceId);
                // Characters in the name that are not valid in Windows file names are replaced
                // with underscores.
                string logViewerAgentFile = System.IO.Path.Combine(logViewerFolderPath, FileExtensions.ToSafeWindowsFileName(agentFileName, "_"));
                Log.Info($"Saving IXVARO Log Viewer info to [{logViewerAgentFile}]");

                var serializer = new JsonSerializer();

                using (var file = new StreamWriter(logViewerAgentFile, false, Encoding.Unicode))
                    serializer.Serialize(file, logViewerList);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save IXVARO Log Viewer info. Error: " + ex.ToLogMessage());
            }
        }

        /// <summary>
        /// Puts one page file into the image archive: a real page is moved and a placeholder is
        /// copied. A missing source is only logged, which leaves that page without a file.
        /// </summary>
        private static void MoveFile(Guid docGuid, int pageNumber, string sourcePath, string destinationPath, bool isImagePlaceholder)
        {
            if (!System.IO.File.Exists(sourcePath))
            {
                Log.Error($"Page file does not exist at [{sourcePath}]. Doc GUID: {docGuid}, page number: {pageNumber}");
                return;
            }

            // An existing target is removed first, because both File.Copy without overwrite and
            // File.Move fail when the target exists.
            if (System.IO.File.Exists(destinationPath))
                destinationPath.TryDelete();

            // NOTE: Destination directory might not exist for subsequent pages, so ensure the directory exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destinationPath));

            if (isImagePlaceholder)
                File.Copy(sourcePath, destinationPath);
            else
                File.Move(sourcePath, destinationPath);
        }

        /// <summary>
        /// Keeps a history of errors. A non-blank current error is pushed to the front of
        /// PreviousErrorMessage and replaced by the new message, even a blank one: error A,
        /// previous B and new C give error C and previous A then B. With no current error, only a
        /// non-blank new message is set.
        /// </summary>
        private static void UpdateIxvaroDocErrorMessage(ConcreteIxvaroDocument ixvaroDoc, string errorMessage)
        {
            if (!string.IsNullOrWhiteSpace(ixvaroDoc.ErrorMessage))
            {
                ixvaroDoc.PreviousErrorMessage = string.IsNullOrWhiteSpace(ixvaroDoc.PreviousErrorMessage) ? ixvaroDoc.ErrorMessage : ixvaroDoc.ErrorMessage + Environment.NewLine + ixvaroDoc.PreviousErrorMessage;
                ixvaroDoc.ErrorMessage = errorMessage;
            }
            else if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                ixvaroDoc.ErrorMessage = errorMessage;
            }
        }
    }
}
