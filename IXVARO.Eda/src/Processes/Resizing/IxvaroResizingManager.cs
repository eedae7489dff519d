/*
 * Writes per-item resizing outcomes back into an opened IXVARO case and turns failed items into
 * Log Viewer rows. Agents pass batches to PopulateIxvaro, which updates each document and collects
 * failures in LogViewerList. A final call with an empty batch saves that list to the agent's JSON
 * file through SaveAgentLogViewerInfo. GenerateLogViewerCsvFile later loads every agent file for
 * the session into the same list, writes the numbered CSV and deletes the agent files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaCommon;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Document;
using Newtonsoft.Json;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;

namespace IXVARO.Eda.Processes.Resizing
{
    /// <summary>
    /// Writes resizing results into the IXVARO case and builds Log Viewer output. Each agent saves a
    /// JSON file per session, and later these are merged into a single CSV.
    /// </summary>
    internal class IxvaroResizingManager
    {
        private const string ImageResizing = "Image Resizing";
        /// <summary>
        /// This path is relative to the IXVARO case home directory, and both the agent JSON files
        /// and the merged CSV are written there.
        /// </summary>
        private const string LogViewerDirectory = @"$Logs\TurboImager";
        /// <summary>
        /// The arguments are the session Id, the agent UID and the agent instance Id, so concurrent
        /// agents and instances write separate files.
        /// </summary>
        private const string LogViewerAgentFileFormat = "LogViewer_{0}_{1}_{2}.json";
        /// <summary>
        /// The CSV is named from the session's creation time, using a 12-hour clock, apostrophes as
        /// time separators and the AM/PM designator, followed by the machine name.
        /// </summary>
        private const string LogViewerCsvFileFormat = @"{0:yyyy-MM-dd_hh\'mm\'ss\'tt}_{1}.csv";
        private const string LogViewerAgentFileSearchPattern = "LogViewer_{0}*.json";

        private readonly IxvaroCase IxvaroCase;
        private readonly List<LogViewerEntry> LogViewerList;

        public IxvaroResizingManager(IEdaCase parentCase, IImagingSession resizingSession)
        {
            if (resizingSession == null)
            {
                throw new ArgumentNullException(nameof(resizingSession));
            }

            // The case INI path is derived from the EDA case listing for the session's case: the
            // home directory with its \$EdaCase segment removed, combined with the project INI
            // file name. For example, ...\Foo\$EdaCase resolves to ...\Foo\ plus that name.
            string ixvaroCaseName = parentCase.EdaEnvironment.CaseListings.GetCaseListingByUuid(resizingSession.CaseIdentifier).HomeDir
                .StripBackslash()
                .Replace(@"\$EdaCase", string.Empty)
                .CombinePathSafe(IXVARONames.ProjectIniFilename);

            if (File.Exists(ixvaroCaseName) == false )
            {
                throw new IxvaroIntegrationException("IXVARO case INI does not exist at [" + ixvaroCaseName + "].");
            }

            IxvaroIntegration ixvaroIntegration = new IxvaroIntegration();
            IxvaroCase = ixvaroIntegration.CaseManager.Open(ixvaroCaseName);
            LogViewerList = new List<LogViewerEntry>();
            PopulateIxvaroTimer = new Stopwatch();
            ImagesRootPath = IxvaroCase.ImageArchiveDirectory;
        }

        public string ImagesRootPath { get; private set; }

        public int PopulateIxvaroCount { get; private set; }

        public Stopwatch PopulateIxvaroTimer { get; }

        public void GenerateLogViewerCsvFile(IImagingSession resizingSession)
        {
            if (resizingSession == null)
            {
                return;
            }

            // This is declared outside the try so that the finally block can delete whatever agent
            // files were found, even when loading or writing fails.
            FileInfo[] agentFiles = null;
            try
            {
                string ixvaroTurboImagerDirectory = Path.Combine(IxvaroCase.HomeDirectory, LogViewerDirectory);
                var ixvaroTurboImagerDirInfo = Directory.CreateDirectory(ixvaroTurboImagerDirectory);
                string agentFilePattern = string.Format(LogViewerAgentFileSearchPattern, resizingSession.Id);
                agentFiles = ixvaroTurboImagerDirInfo.GetFiles(agentFilePattern);

                var serializer = new JsonSerializer();
                foreach (FileInfo agentFile in agentFiles)
                {
                    Log.Info($"Loading IXVARO Log Viewer info from [{agentFile.FullName}]");
                    // SaveAgentLogViewerInfo writes the agent files with Encoding.Unicode, so the
                    // reader must use the same encoding.
                    using (var reader = new StreamReader(agentFile.FullName, Encoding.Unicode))
                    {
                        var jsonReader = new JsonTextReader(reader);
                        LogViewerList.AddRange(serializer.Deserialize<List<LogViewerEntry>>(jsonReader));
                    }
                }

                // No CSV is written when the session did not fail and no item failed, but the
                // finally block still removes the agent files.
                if (resizingSession.State != ImagingSessionState.Failed && LogViewerList.IsEmpty())
                {
                    return;
                }

                string ixvaroLogViewerCsv = Path.Combine(ixvaroTurboImagerDirectory, string.Format(LogViewerCsvFileFormat, resizingSession.Created, Environment.MachineName));
                Log.Info($"Generating IXVARO Log Viewer CSV file [{ixvaroLogViewerCsv}] for imaging session Id: {resizingSession.Id}");

                using (var writer = new StreamWriter(ixvaroLogViewerCsv, false, Encoding.Unicode))
                {
                    writer.WriteLine(@"ErrNo, ""ID"", ""BegDoc#"", ""DocID"", ""Document"", ""Process"", ""Station"", ""ErrorMsg"", ""Folder""");

                    int viewerEntryNumber = 1;

                    // A failed session gets its own first row, carrying only the process name and
                    // the session's error message, so item rows then start at 2.
                    if (resizingSession.State == ImagingSessionState.Failed)
                    {
                        writer.WriteLine($@"{viewerEntryNumber},""""," +
                            $@"""""," +
                            $@"""""," +
                            $@"""""," +
                            $@"""{ImageResizing}""," +
                            $@"""""," +
                            $@"""{resizingSession.ErrorMessage}""," +
                            @"""""");
                        viewerEntryNumber++;
                    }

                    // Row order comes from LogViewerEntry.CompareTo, not from agent or file order.
                    LogViewerList.Sort((viewerEntry, otherEntry) => viewerEntry.CompareTo(otherEntry));
                    foreach (LogViewerEntry viewerEntry in LogViewerList)
                    {
                        writer.WriteLine($@"{viewerEntryNumber}," +
                            $@"""{viewerEntry.IxvaroId}""," +
                            $@"""{viewerEntry.BegDocNum}""," +
                            $@"""{viewerEntry.DocId}""," +
                            $@"""{viewerEntryNumber.ToString("000-")}{viewerEntry.DocExt}""," +
                            $@"""{ImageResizing}""," +
                            $@"""{viewerEntry.Station}""," +
                            $@"""{viewerEntry.ErrorMsg}""," +
                            $@"""{viewerEntry.Folder}""");

                        viewerEntryNumber++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to generate IXVARO Log Viewer CSV file. Error: " + ex.ToLogMessage());
            }
            finally
            {
                if (agentFiles != null)
                {
                    foreach (FileInfo agentFile in agentFiles)
                    {
                        agentFile.FullName.TryDelete();
                    }
                }
            }
        }

        public void PopulateIxvaro(IReadOnlyCollection<IImagingItem> items, IImagingSession resizingSession, string agentUid, int agentInstanceId)
        {
            // A null or empty batch is the agent's end-of-work signal: it saves the collected
            // failures to the agent JSON file and logs totals instead of updating documents.
            if (items.IsNullOrEmpty())
            {
                SaveAgentLogViewerInfo(resizingSession, agentUid, agentInstanceId);
                Log.Info($"Total documents populated in IXVARO by this agent: {PopulateIxvaroCount} in {PopulateIxvaroTimer.Elapsed}");
                return;
            }

            // Start and Stop bracket each batch, so Elapsed sums the time over all batches on this
            // instance.
            PopulateIxvaroTimer.Start();
            foreach (var item in items)
            {
                ConcreteIxvaroDocument ixvaroDoc = null;
                try
                {
                    ixvaroDoc = IxvaroCase.Documents.GetDocumentByGuid(item.DocumentIdentifier);
                    // A GUID with no matching document is logged and skipped; it is neither
                    // counted nor added to the Log Viewer list.
                    if (ixvaroDoc == null)
                    {
                        Log.Error($"IXVARO document does not exist. GUID: {item.DocumentIdentifier}.");
                        continue;
                    }
                    
                    UpdateIxvaroDocErrorMessage(ixvaroDoc, item.ErrorMessage);
                    IxvaroCase.Documents.Update(ixvaroDoc);
                    PopulateIxvaroCount++;

                    // Every processed item has its error message written back, but only items in
                    // the Fail state become Log Viewer rows, and Station records the handling
                    // agent.
                    if (item.ResizingItemState == ResizingItemState.Fail)
                    {
                        LogViewerList.Add(new LogViewerEntry()
                        {
                            BegDocNum = ixvaroDoc.BegDocNum,
                            DocExt = ixvaroDoc.DocExt.ToUpper(),
                            DocId = ixvaroDoc.DocID,
                            ErrorMsg = item.ErrorMessage,
                            Folder = ixvaroDoc.RecordPath,
                            ImagingItemId =  item.Id,
                            IxvaroId = ixvaroDoc.Id,
                            Station = agentUid
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to populate resizing results into IXVARO document. GUID: " + item.DocumentIdentifier + Environment.NewLine + ex.ToLogMessage());

                    // If the document was loaded before the failure, the failure text is written
                    // onto it, and any error from that second attempt is swallowed so the loop
                    // continues.
                    if (ixvaroDoc != null)
                    {
                        try
                        {
                            UpdateIxvaroDocErrorMessage(ixvaroDoc, "Failed to populate resizing results into IXVARO document. " + ex.Message);
                            IxvaroCase.Documents.Update(ixvaroDoc);
                        }
                        catch
                        {
                            // Intentionally ignoring this error
                        }
                    }
                }
            }
            PopulateIxvaroTimer.Stop();

            Log.Info($"Completed documents: {PopulateIxvaroCount}");
        }
        
        /// <summary>
        /// Writes this instance's LogViewerList as a JSON array, overwriting any earlier file of
        /// the same name. Nothing is written for a null session or an empty list, and errors are
        /// only logged.
        /// </summary>
        public void SaveAgentLogViewerInfo(IImagingSession resizingSession, string agentUid, int agentInstanceId)
        {
            try
            {
                if (resizingSession == null)
                {
                    return;
                }

                if (LogViewerList.IsEmpty())
                {
                    return;
                }

                string ixvaroTurboImagerDirectory = Path.Combine(IxvaroCase.HomeDirectory, LogViewerDirectory);
                Directory.CreateDirectory(ixvaroTurboImagerDirectory);

                // The agent UID goes into the file name, so the formatted name is passed through
                // ToSafeWindowsFileName before it is combined with the directory.
                string agentFilePath = Path.Combine(ixvaroTurboImagerDirectory, string.Format(LogViewerAgentFileFormat, resizingSession.Id, agentUid, agentInstanceId)
                    .ToSafeWindowsFileName());
                Log.Info($"Saving IXVARO Log Viewer info to [{agentFilePath}]");
                
                using (var writer = new StreamWriter(agentFilePath, false, Encoding.Unicode))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(writer, LogViewerList);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save IXVARO Log Viewer info. Error: " + ex.ToLogMessage());
            }
        }

        /// <summary>
        /// Keeps an error history. A non-blank current message is pushed, newline-separated, in
        /// front of PreviousErrorMessage and then replaced by the new one even if that is blank. A
        /// blank current message is replaced only by a non-blank new one. For example, current A,
        /// previous B and a blank new message leave A above B and a blank current message.
        /// </summary>
        private static void UpdateIxvaroDocErrorMessage(IxvaroDocument ixvaroDoc, string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(ixvaroDoc.ErrorMessage) == false)
            {
                ixvaroDoc.PreviousErrorMessage = string.IsNullOrWhiteSpace(ixvaroDoc.PreviousErrorMessage)
                    ? ixvaroDoc.ErrorMessage
                    : ixvaroDoc.ErrorMessage + Environment.NewLine + ixvaroDoc.PreviousErrorMessage;
                ixvaroDoc.ErrorMessage = errorMessage;
                return;
            }

            if (string.IsNullOrWhiteSpace(errorMessage) == false)
            {
                ixvaroDoc.ErrorMessage = errorMessage;
            }
        }
    }
}
