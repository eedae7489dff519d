using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps.ContainerProgress;
using IXVARO.Dps.Extractors;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;

namespace IXVARO.Dps.Mail.Outlook
{
    /// <summary>
    /// Expands PST/OST files using Aspose
    /// </summary>
    public class AsposePstExpander : PstExpander
    {
        #region Public Methods

        /// <summary>
        /// Runs once per AppDomain before any instance or static member is used, so every PST
        /// opened here is under the license; a failure here makes the type unusable.
        /// </summary>
        static AsposePstExpander()
        {
            using (var licenseStream = Util.GetAsposeLicenseStream())
            {
                new License().SetLicense(licenseStream);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentLister">Calling lister object</param>
        public AsposePstExpander(ExpanderBase parentLister) : base(parentLister)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AsposePstExpander() : base(null)
        {
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~AsposePstExpander()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this AsposePstExpander.
        /// </summary>
        public void Dispose()
        {
            // call our private Dispose method. Pass true to indicate that the user has called Dispose().
            Dispose(true);

            // explicitly called to remove us from the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Expands all contents of the pst or ost file
        /// Assumes that all pre-processing has been performed, we are in control over checking for encryption, etc.
        /// </summary>
        /// <param name="parentDoc">Document object representing the pst or ost file.</param>
        /// <param name="parentBuffer">Data read into the parentDoc if in-memory expansion is required.</param>
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // offset and count stay -1 when this agent owns the whole store; ExpandPst and
            // ListFolder treat -1/-1 as "process everything".
            Log.Debug("AsposePstExpander::ExpandAll - File:{0}", parentDoc.FullPath);
            var offset = -1;
            var count = -1;
            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
            PersonalStorage pst = null;
            try
            {
                try
                {
                    pst = OpenPst(parentDoc, parentBuffer);
                }
                catch (MailStoreTimeoutException te)
                {
                    Log.Warning("Timeout opening Mailstore - " + te);
                    throw;
                }
                catch (Exception e)
                {
                    Log.Warning("Error opening Mailstore - " + e);
                    parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookItem, SubProcessFlags.Expand, e.Message, e));
                    return;
                }

                // The item count comes from a second read of the store and drives both the chunk
                // split and the expected-count check afterwards.
                var totalCount = AsposePstUtil.GetPstItemsCount(parentDoc, parentBuffer);
                // Empty AdditionalData means this is the first pass over the store, not a chunk
                // handed to an agent.
                if (string.IsNullOrEmpty(parentDoc.AdditionalData))
                {
                    // determine if use inventory.
                    if (ShouldInventoryContainer(parentDoc.Size, minimumSize: 0, totalCount, MinMailstoreInventoryEntries))
                    {
                        Log.Info("Determining lists of messages to assign to each agent.");

                        // Integer division; the last agent takes the remainder. With 10 007 items
                        // and 4 agents: 2 501 each for agents 1-3 (offsets 0, 2501, 5002) and 2
                        // 504 for agent 4 starting at 7503. With fewer items than agents, all but
                        // the last get zero.
                        var numPerList = totalCount / MaxContainerIngestionAgents;
                        for (var agentIndex = 0; agentIndex < MaxContainerIngestionAgents; agentIndex++)
                        {
                            offset = numPerList * agentIndex;
                            count = agentIndex == MaxContainerIngestionAgents - 1 ? totalCount - offset : numPerList;
                            Log.Info($"Agent #{agentIndex+1} will process messages #{(offset+1).ToString()} to #{(offset+count).ToString()}.");
                            var additionalData = ChunkInfo.GetSerializedChunkInfo(offset, count);
                            // Each chunk is queued as its own inventory entry; this pass stops
                            // after queuing and expands nothing itself.
                            DpsEmailFromContainerInventoryEntry(parentDoc, string.Empty, additionalData, 0);
                        }

                        Log.Info("Mailstore chunks queued for multi-agent processing.");
                        return;
                    }
                }
                else
                {
                    // Chunk pass: resume counting from the chunk's offset so CurrentOffset lines
                    // up with the global message index.
                    var chunkInfo = ChunkInfo.GetDeserializedChunkInfo(parentDoc.AdditionalData);

                    offset = chunkInfo.Offset;
                    count = chunkInfo.Count;
                    CurrentOffset = offset;

                    // Passes 1-based first and last message numbers of the chunk.
                    if (!ValidateContainerChunkStartingPoint(parentDoc, offset+1, offset+count))
                    {
                        return;
                    }
                }

                // Only the top-level store reports container progress; nested stores do not
                // replace it.
                if (parentDoc.Depth == 0)
                {
                    parentDoc.ContainerProgress = new ContainerCountProgress(parentDoc.Size, totalCount);
                    ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompletedPreviously = StartAtOffset;
                }

                _pstItemExpander = new AsposePstItemExpander(this);
                ExpandPst(parentDoc, pst, offset, count, totalCount);
            }
            finally
            {
                // Disposed on every exit path, including the early returns and the rethrown
                // timeout.
                pst?.Dispose();
            }

            Log.Debug("AsposePstExpander::ExpandAll END");
        }
        #endregion

        /// <summary>
        /// Reopens (or reuses) the store and rebuilds one message from its entry id, with folder
        /// path found by searching the tree.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            var pst = GetCachedPstFileForExpandSingle(parentDoc, parentBuffer);
            var idBytes = IXVARO.Dps.Extractors.MailExtractorBase.EntryIdToByteArray(targetUri.Locator);
            var message = pst.ExtractMessage(idBytes);
            _pstItemExpander = new AsposePstItemExpander(this);
            // Offset comes from the parent's EmbedOffset and size is passed as 0, unlike full
            // expansion.
            var target = parentDoc.NewEmailFromStore(MailUtil.FileTitleFromSubject(message.Subject), GetPathForItem(pst, idBytes), parentDoc.EmbedOffset, targetUri.Locator, 0L);
            target.IsReanalyzedDoc = true;
            if (ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk)
            {
                SaveMapiMessageToDisk(message, target);
            }
            DocumentExpanded(target);
            ProcessMessage(target, message);
            return target;
        }

        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled)
            {
                return;
            }

            // Navigates one level per call: at the end point the message is saved, otherwise the
            // index advances and the attachment expander continues down the path.
            using (Stream parentStream = FileExtensions.OpenRead(parentFilePath, parentBuffer))
            {
                using (PersonalStorage pst = PersonalStorage.FromStream(parentStream))
                {
                    var item = pst.ExtractMessage(navigator.CurrentPoint.Locator.HexStringToBytes());
                    if (navigator.IsEndPoint)
                    {
                        item.Save(navigator.OutputFile);
                    }
                    else
                    {
                        navigator.CurrentPointIndex++;
                        var itemExpander = new AsposePstItemExpander(this);
                        itemExpander.ExtractFile(item, navigator, true);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the cached pst file opened for single item expansion.
        /// </summary>
        /// <param name="disposing">True when called from Dispose().</param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path does nothing, since the cached store is a managed object that may
            // already be finalized.
            if (!disposing)
            {
                return;
            }

            _expandSinglePstFile?.Dispose();
            _expandSinglePstFile = null;
        }

        /// <summary>
        /// Depth-first search; returns the full path of the first folder holding the entry id, or
        /// an empty string when no folder does.
        /// </summary>
        private static string FindMessageInFolder(FolderInfo folder, byte[] messageId)
        {
            if (folder.EnumerateMessages().Any(message => message.EntryId.SequenceEqual(messageId)))
            {
                return folder.RetrieveFullPath();
            }

            if (folder.GetSubFolders().Count == 0)
            {
                return string.Empty;
            }

            foreach (var subFolder in folder.GetSubFolders())
            {
                var match = FindMessageInFolder(subFolder, messageId);
                if (!string.IsNullOrEmpty(match))
                {
                    return match;
                }
            }

            return string.Empty;
        }

        private static string GetComments(PersonalStorage pst)
        {
            string comments = null;
            // Prefers the Unicode comment property and falls back to the ANSI one; never returns
            // null.
            if (pst.Store.Properties.ContainsKey(MapiPropertyTag.PR_COMMENT_W))
            {
                comments = pst.Store.Properties[MapiPropertyTag.PR_COMMENT_W]?.ToString();
            }
            else if (pst.Store.Properties.ContainsKey(MapiPropertyTag.PR_COMMENT_A))
            {
                comments = pst.Store.Properties[MapiPropertyTag.PR_COMMENT_A]?.ToString();
            }

            return comments ?? string.Empty;
        }

        private static string GetPathForItem(PersonalStorage pst, byte[] messageId)
        {
            // With an empty folder match the path still includes the store name followed by a
            // separator.
            return PstUtil.FormatItemPath(string.Join("\\", pst.Store.DisplayName, FindMessageInFolder(pst.RootFolder, messageId)));
        }

        private void CreateAndProcessMessage(DpsDocument parentDoc, KeyValuePair<string, MapiMessage> targetItem, string displayName, string folder)
        {
            // CurrentOffset counts every message visited, including skipped ones, so resumption at
            // StartAtOffset matches the global index.
            if (++CurrentOffset < StartAtOffset)
            {
                // OnPulse is responsible for sending 'keep alive' feedback to cloud.  We still want to send the feedback to cloud even if we're just skipping ahead.
                OnPulse(null);
                return;
            }

            Log.Debug("[EMAIL  Start]  Offset:{0}   Location:[{1}]   ItemId:[{2}]", CurrentOffset, parentDoc.CompositeName, targetItem.Value.InternetMessageId);

            // This subject marks an entry that failed to read; its body carries the error text
            // recorded as the exception.
            if (targetItem.Value.Subject == "@@LN::ERROR@@")
            {
                Log.Warning("Error encountered reading the entry - skipping");
                parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookItem, SubProcessFlags.Expand, targetItem.Value.Body));
                return;
            }

            var location =
                PstUtil.FormatItemPath(string.Join(@"\", new[] { displayName, folder }));

            var itemClass = targetItem.Value.MessageClass;
            if (PstExpanderOptions.PstMessageClassFilter.Contains(itemClass ?? string.Empty))
            {
                Log.Info("PST item skipped due to message class filter. Class:[{0}]", itemClass);
                return;
            }

            // Empty message classes are also skipped here but, unlike the filter above, still
            // update progress below.
            if (string.IsNullOrEmpty(itemClass) || PstExpanderOptions.PstMessageClassFilter.Contains(itemClass))
            {
                Log.Info("PST item skipped due to message class blacklist. Class:[{0}]]", itemClass);
            }
            else
            {
                var titleName = MailUtil.FileTitleFromSubject(targetItem.Value.Subject); // Mapi dll handles message title already

                try
                {
                    var target = parentDoc.NewEmailFromStore(titleName, location, CurrentOffset, targetItem.Key, AsposePstUtil.GetMessageSize(targetItem.Value));
                    if (ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk)
                    {
                        SaveMapiMessageToDisk(targetItem.Value, target);
                    }
                    DocumentExpanded(target);

                    ProcessMessage(target, targetItem.Value);
                }
                catch (Exception e)
                {
                    Log.Error($"Error processing message: {parentDoc.FullPath} | {location} | {titleName} {Environment.NewLine}{e.ToLogMessage()}");
                    // Rethrown so one bad message aborts the expansion rather than being silently
                    // lost.
                    throw;
                }
            }

            // Progress is set to the global index, so it counts skipped items too.
            if (parentDoc.ContainerProgress != null)
            {
                ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompleted = CurrentOffset;
            }

            Log.Debug("[EMAIL  End]  Offset:{0}   Location:[{1}]   ItemId:[{2}]", CurrentOffset, parentDoc.CompositeName, targetItem.Value.InternetMessageId);
        }

        private void ExpandPst(DpsDocument parentDoc, PersonalStorage parentPst, int offset, int count, int totalCount)
        {
            if (offset == -1 && count == -1)
            {
                Log.Info("This agent is processing all messages in this mailstore.");
            }
            else
            {
                Log.Info($"This agent is processing messages #{(offset+1).ToString()} to #{(offset+count).ToString()}, resuming at #{StartAtOffset}.");
            }

            long itemsRead = 0, itemsProcessed = 0;

            // Counters are shared by reference across the recursive folder walk so the chunk
            // window spans folder boundaries.
            ListFolder(parentDoc, parentPst, parentPst.RootFolder, offset, count, ref itemsRead, ref itemsProcessed);

            ValidateProcessedCount(parentDoc, itemsProcessed, count, totalCount);
        }

        private void ValidateProcessedCount(DpsDocument parentDoc, long itemsProcessed, int count, int totalCount)
        {
            if (Cancelled) 
            {
                return; // Sometimes when the conversion is stopped mid-stream we may not have all the items.  That's ok.
            }

	        // -1 count means the whole store, so the expected total is totalCount.
	        var expectedItemsProcessed = count == -1 ? totalCount : count;
            if (itemsProcessed != expectedItemsProcessed) 
            {
                var errorMsg =
                    $"Error processing {parentDoc.FullPath}. Expected items that should have been processed by this agent: {expectedItemsProcessed}, actual items processed: {itemsProcessed}";

                Log.Error(errorMsg);
                parentDoc.Exceptions.Add(new ListingException(ExpanderType, errorMsg));
            }
        }

        private PersonalStorage GetCachedPstFileForExpandSingle(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // Without a working file the store is reopened on every call, because there is no name
            // to key the cache on.
            if (string.IsNullOrWhiteSpace(parentDoc.WorkingFile))
            {
                _expandSinglePstFile?.Dispose();
                _expandSinglePstFile = null;
                _expandSinglePstFile = OpenPst(parentDoc, parentBuffer);
                ExpandSinglePstFileName = "";
            }
            else if (_expandSinglePstFile == null || parentDoc.WorkingFile != ExpandSinglePstFileName)
            {
                _expandSinglePstFile?.Dispose();
                _expandSinglePstFile = null;
                _expandSinglePstFile = OpenPst(parentDoc, parentBuffer);
                ExpandSinglePstFileName = parentDoc.WorkingFile;
            }
            return _expandSinglePstFile;
        }

        private void ListFolder(DpsDocument parentDoc, PersonalStorage parentPst, FolderInfo parentFolder, int offset, int count, ref long itemsRead, ref long itemsProcessed)
        {
            if (Cancelled) 
            {
                return;
            }
            // With count -1 this never matches, so a full-store pass walks every folder.
            if (itemsProcessed == count)
            {
                return; // We've already processed the items this agent is responsible for.
            }

            var numFolderItems = parentFolder.ContentCount;
            // Whole folder lies before the chunk, so it is counted and skipped without reading
            // contents.
            if (itemsRead + numFolderItems <= offset)
            {
                itemsRead += numFolderItems; // All items in this folder are before our required chunk.  This could only happen in the group process, could not happen in a single-agent.
            }
            else if (numFolderItems > 0)
            {
                var folderPath = PstUtil.FormatItemPath(parentFolder.RetrieveFullPath());
                // Example: offset 5002 with 5000 items read before a 300-item folder gives start
                // 2; with count 2501 and nothing processed, 298 items are taken.
                var startIndex = (int)Math.Max(offset - itemsRead, 0); // Index within this folder's contents where we start grabbing items.
                var numThisFolderToProcess = count == -1 ? numFolderItems : (int)Math.Min(count - itemsProcessed, numFolderItems - startIndex); // How many items in this folder we're supposed to process.
                var endIndex = startIndex + numThisFolderToProcess; // Index within this folder's contents where we stop grabbing items.

                itemsRead += startIndex;

                Log.Debug($"Before processing folder [{folderPath}]. Total items in folder: {numFolderItems}, folder start index: {startIndex}, folder items to be processed: {numThisFolderToProcess}, items read: {itemsRead}, items processed: {itemsProcessed}");

                // Contents are read in pages of at most 2000 to bound memory per GetContents call.
                int pageSize = numThisFolderToProcess > 2000 ? 2000 : numThisFolderToProcess;
                while (startIndex < endIndex) 
                {
                    foreach (var messageInfo in parentFolder.GetContents(startIndex, pageSize))
                    {
                        if (Cancelled) {
                            return;
                        }
                        itemsRead++;

                        var targetItem = AsposePstUtil.CreateIdAndMessagePairing(parentPst, messageInfo);

                        CreateAndProcessMessage(parentDoc, targetItem, parentPst.Store.DisplayName, folderPath);
                        itemsProcessed++;
                        ShowProgress(itemsProcessed == count);

                        if (itemsProcessed == count)
                        {
                            Log.Debug($"After processing folder [{folderPath}]. Items read: {itemsRead}, items processed: {itemsProcessed}");
                            return;
                        }
                    }

                    ShowProgress(count == -1);

                    startIndex += pageSize;
                    // Shrinks the last page so reading stops exactly at endIndex.
                    pageSize = startIndex + 2000 > endIndex ? endIndex - startIndex : 2000;
                }

                Log.Debug($"After processing folder [{folderPath}]. Items read: {itemsRead}, items processed: {itemsProcessed}");
                // A mismatch means the loop overshot endIndex because a page returned past the
                // window.
                if (startIndex != endIndex)
                {
                    Log.Error($"Error processing folder [{folderPath}]. Expected items that should have been processed from this folder: {numThisFolderToProcess}, actual items processed: {numThisFolderToProcess - (endIndex - startIndex)}");
                }
            }

            if (Cancelled)
            {
                return; // Can use return here because we're asserting in the calling layer's for loop.
            }

            // Subfolders are visited after this folder's own items, matching the order
            // GetPstItemsCount is assumed to count in.
            var subFolders = parentFolder.GetSubFolders();
            if (subFolders.Count == 0)
            {
                return;
            }

            foreach (var folder in subFolders)
            {
                ListFolder(parentDoc, parentPst, folder, offset, count, ref itemsRead, ref itemsProcessed);
            }
        }

        /// <summary>
        /// Opening runs on a separate task so the pulse callback keeps firing while a slow store
        /// opens.
        /// </summary>
        private PersonalStorage OpenPst(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // This function gets called a lot and we're going to off-thread here to keep this blocking from keeping the
            // important thread that is posting timestamp information back to the cloud from doing its job
            SetStoreFormat(parentDoc.WorkingFile, parentBuffer);

            // Create a task to the open of the PST
            var openTask = new Task<PersonalStorage>(() => PersonalStorage.FromStream(parentDoc.WorkingFile.OpenRead(parentBuffer)));

            // Create a timer to keep track of our timeouts
            var fileOpenTimer = Stopwatch.StartNew();

            // number of milliseconds we wait for the task to open the file
            var singleFileOpenTimeoutMs = 100;  // check for timeout every tenth of a second

            // since large files can be slow in opening we check less often for files larger than 2GB
            if (parentDoc.Size > 2147483648)
            {
                // Stores over 2 GiB are polled every second instead of every 100 ms.
                singleFileOpenTimeoutMs *= 10; // (1 second);
            }

            // start the task
            openTask.Start();

            // wait until the task completes assuming that we don't time out
            while (!openTask.Wait(singleFileOpenTimeoutMs))
            {
                // call the pulse callback so that the nativ conversion does not shutdown
                OnPulse(null);

                // check for an overall file eeding time out too
                if (fileOpenTimer.Elapsed.TotalSeconds > PstExpanderOptions.PstOpenTimeout)
                {
                    // The overall limit is in seconds and is checked only between polls, so it can
                    // be exceeded by up to one poll interval; the open task is left running.
                    throw new MailStoreTimeoutException(string.Format("The PST failed to open in the specified amount of time ({0:N0} seconds)", PstExpanderOptions.PstOpenTimeout));
                }
            }

            // get any exceptions that may have occurred
            if (openTask.IsFaulted)
            {
                // Flattened so nested aggregate exceptions surface as one exception to ExpandAll's
                // handler.
                throw openTask.Exception.Flatten();
            }

            // file is has been opened
            var pst = openTask.Result;

            if (pst == null)
            {
                return null; // No PST file for some reason.  Presumed already logged.
            }

            parentDoc.Title = pst.Store.DisplayName;
            parentDoc.Comments = GetComments(pst);

            // A non-zero password property marks a protected store; the value is recorded as a
            // checksum and the store is treated as already opened.
            var pstCheckSum = pst.Store.Properties[MapiPropertyTag.PR_PST_PASSWORD]?.GetLong() ?? 0;
            if (pstCheckSum > 0)
            {
                parentDoc.IsDecrypted = true;
                parentDoc.Password = "CheckSum:" + pstCheckSum.ToString();
                parentDoc.EncryptionNotes = "[Checksum: " + pstCheckSum + "]";
            }

            return pst;
        }

        private void ProcessMessage(DpsEmail target, MapiMessage message)
        {
            AsposePstUtil.SetPstItemMetadata(target, message);

            // Log outlook files that were created as Ansi format
            target.IsParentStoreAnsi = IsAnsi;

            AsposePstUtil.SubProcessMessage(target, this, message);

            if (ExpandEmailAttachments && message.Attachments.Count > 0)
            {
                // The attachment expander is shared across messages, so its offset is reset before
                // each message's attachments.
                _pstItemExpander.CurrentOffset = 0;
                // Process message attachments
                _pstItemExpander.ListContents(target, message);
            }
        }
        #region Data Members

        private PersonalStorage _expandSinglePstFile;
        private AsposePstItemExpander _pstItemExpander;
        #endregion
    }
}
