/*
 * Expands an Outlook PST with the Independentsoft PST library into one email document per item,
 * passing each message's attachments to a PstNetPstItemExpander. ExpandAll opens the store on a
 * background task with a timeout and walks the root and every folder below it one item at a time.
 * It skips items below StartAtOffset or in the message-class filter. ExpandSingle reloads one item
 * by the hex entry ID stored as its locator, keeping the opened PST cached between calls.
 * ExtractFile reopens the store to save one item or to navigate further into it.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using Independentsoft.Pst;
using IXVARO.Dps.ContainerProgress;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IXVARO.Dps.Mail.Outlook
{
    public class PstNetPstExpander : PstExpander, IDisposable
    {
        /// <summary>
        /// Cached store used only by ExpandSingle; ExpandAll opens and disposes its own store.
        /// </summary>
        PstFile _expandSinglePstFile = null;
        /// <summary>
        /// ExpandAll and ExpandSingle recreate this before any message is processed, and
        /// ProcessMessage relies on it being set.
        /// </summary>
        PstNetPstItemExpander _pstItemExpander;

        public PstNetPstExpander(ExpanderBase parentLister) : base(parentLister)
        {
        }

        public PstNetPstExpander() : base(null)
        {
        }

        ~PstNetPstExpander()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            _expandSinglePstFile?.Dispose();
            _expandSinglePstFile = null;
        }

        /// <summary>
        /// Climbs from parentId through ParentId links, collecting display names until it reaches
        /// the mailbox root or a missing folder, then adds the store name. Example: for
        /// Inbox\Projects in a store named Archive, names is [Projects, Inbox, Archive], and the
        /// joined path is Archive\Inbox\Projects before FormatItemPath.
        /// </summary>
        static string GetPathForItem(PstFile pst, long parentId)
        {
            var names = new List<string>();
            for (var parentFolder = pst.GetFolder(parentId); parentFolder is not null && parentFolder.Id != pst.MailboxRoot.Id; parentFolder = pst.GetFolder(parentFolder.ParentId))
            {
                names.Add(parentFolder.DisplayName ?? "[unknown]");
            }
            names.Add(pst.MessageStore.DisplayName);
            var path = string.Join("\\", Enumerable.Reverse(names));

            return PstUtil.FormatItemPath(path);
        }

        void CreateAndProcessMessage(DpsDocument parentDoc, Item targetItem, string folder)
        {
            Log.Debug("[EMAIL]  Offset:{0}   Location:[{1}]   ItemId:[{2}]", CurrentOffset, parentDoc.CompositeName, targetItem.InternetMessageId);

            string messageClass;

            // CurrentOffset advances for every item, skipped ones included, so each item keeps the
            // same position whether or not earlier items were skipped. With StartAtOffset 3, the
            // first three items (offsets 0, 1 and 2) only pulse. After the increment, the offset
            // given to the new email is one past the value compared here.
            if (CurrentOffset++ < StartAtOffset)
            {
                OnPulse();
                return;
            }

            messageClass = targetItem.MessageClass ?? string.Empty;
            if (PstExpanderOptions.PstMessageClassFilter.Contains(messageClass))
            {
                Log.Info($"PST item skipped due to message class filter. Class:[{messageClass}]");
                return;
            }

            // Also skips items with no message class, which the previous check lets through unless
            // the filter contains an empty string.
            if (string.IsNullOrEmpty(messageClass) || PstExpanderOptions.PstMessageClassFilter.Contains(messageClass))
            {
                Log.Info("PST item skipped due to message class blacklist. Class:[{0}]]", messageClass);
                return;
            }

            string molFileTitle = MailUtil.FileTitleFromSubject(targetItem.Subject);
            try
            {
                // The entry ID is stored as a hex string. ExpandSingle and ExtractFile turn it
                // back into bytes to find the same item again.
                var target = parentDoc.NewEmailFromStore(molFileTitle, folder, CurrentOffset, targetItem.EntryId.ToHexString(), targetItem.Size);                
                DocumentExpanded(target);
                ProcessMessage(target, targetItem);
            }
            catch (Exception e)
            {
                Log.Error($"Error processing message: {parentDoc.FullPath} | {folder} | {molFileTitle} {Environment.NewLine}{e.ToLogMessage()}");
                // Logged with the folder and title, then rethrown, so a failing message propagates
                // out of ExpandAll after the PST is disposed.
                throw;
            }

            // Filtered items return before this point, but CurrentOffset already counts them, so
            // the next processed item's update includes them.
            if (parentDoc.ContainerProgress != null)
            {
                ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompleted = CurrentOffset;
            }
        }

        void ExpandPst(DpsDocument parentDoc, PstFile parentPst)
        {
            Log.Debug("Processing with read-ahead cache DISABLED.");
            // The folder list is gathered before listing begins, and the root is listed separately
            // first.
            var allFolders = parentPst.Root.GetFolders(recursive: true);
            ListFolder(parentDoc, parentPst, parentPst.Root);
            foreach (var folder in allFolders)
            {
                ListFolder(parentDoc, parentPst, folder);
            }
        }

        PstFile GetCachedPstFileForExpandSingle(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // Without a working file, the store comes from the buffer, so it is reopened on every
            // call and never reused. With a working file, the cached store is reused only while
            // WorkingFile matches ExpandSinglePstFileName.
            if (string.IsNullOrWhiteSpace(parentDoc.WorkingFile))
            {
                _expandSinglePstFile?.Close();
                _expandSinglePstFile = OpenPst(parentDoc, parentBuffer);
                ExpandSinglePstFileName = "";
            }
            else if (_expandSinglePstFile == null || parentDoc.WorkingFile != ExpandSinglePstFileName)
            {
                _expandSinglePstFile?.Close();
                _expandSinglePstFile = OpenPst(parentDoc, parentBuffer);
                ExpandSinglePstFileName = parentDoc.WorkingFile;
            }
            else if (_expandSinglePstFile == null)
            {
                _expandSinglePstFile = OpenPst(parentDoc, parentBuffer);
                ExpandSinglePstFileName = parentDoc.WorkingFile;
            }
            return _expandSinglePstFile;
        }

        void ListFolder(DpsDocument parentDoc, PstFile parentPst, Folder parentFolder)
        {
            if (parentFolder.ChildrenCount == 0)
            {
                return;
            }
            // ChildrenCount is re-read on each pass and items are fetched one at a time by index.
            // The folder path is recomputed for every item.
            for (int count = 0; count < parentFolder.ChildrenCount; count++) //this count might change, but it usually doesn't
            {
                if (Cancelled)
                {
                    break;
                }
                string folder = GetPathForItem(parentPst, parentFolder.Id);
                var items = parentFolder.GetItems(count, count + 1);
                if (items.Count > 0)
                {
                    CreateAndProcessMessage(parentDoc, items[0], folder);
                }
            }
        }

        PstFile OpenPst(DpsDocument parentDoc, byte[] parentBuffer)
        {
            SetStoreFormat(parentDoc.WorkingFile, parentBuffer);

            // The constructor runs on a separate task so that this method can keep pulsing and
            // enforce PstOpenTimeout while the store opens.
            var openPstTask = new Task<PstFile>(() => new PstFile(parentDoc.WorkingFile.OpenRead(parentBuffer)));
            Stopwatch openTimer = Stopwatch.StartNew();

            // Don't send a pulse as soon as we start, instead send one after 1/10 of a second. We don't want to send this 
            // pulse for files that open in less than 1/10 second (probably most cases).
            const Int32 initialPulseTimeout = 100;

            // Set the timeout to be 10 times greater for large files 
            const Int32 multiplyFactor = 10;
            const Int64 largeFileThreashold = 2L * 1024L * 1024L * 1024L; // 2GB 

            // Waits 100 ms between pulses, or 1000 ms when the file exceeds 2 GiB. For example,
            // with PstOpenTimeout at 30 seconds, a small file pulses about 300 times before the
            // timeout is thrown.
            Int32 sendPulseTimeout = initialPulseTimeout; 
            if (parentDoc.Size > largeFileThreashold)
            {
                sendPulseTimeout *= multiplyFactor;
            }
            
            openPstTask.Start();
            while (!openPstTask.Wait(sendPulseTimeout))
            {
                OnPulse();
                // If it's been more than the openPst timeout, throw an exception for the item to be saved as a container error.
                if (openTimer.Elapsed.TotalSeconds > PstExpanderOptions.PstOpenTimeout)
                {
                    // The timeout is checked only when a wait slice ends, so the exception arrives
                    // up to one slice after PstOpenTimeout has passed.
                    throw new MailStoreTimeoutException($"The pst failed to open in the specified amount of time ({PstExpanderOptions.PstOpenTimeout:N0} seconds)");
                }
            }

            // Throw any exception that was generated when opening the pst
            if (openPstTask.IsFaulted)
            {
                throw openPstTask.Exception.Flatten();
            }

            // Otherwise we'll accept our pst object
            var pstFile = openPstTask.Result;

            // Update the parentDoc with our pst properties (password)
            if (pstFile.MessageStore != null)
            {
                parentDoc.Title = pstFile.MessageStore.DisplayName ?? string.Empty;
                parentDoc.Comments = pstFile.MessageStore.Comment ?? string.Empty;

                // A nonzero password checksum flags the document as decrypted and records the
                // checksum in place of the password. The note then names the store's encryption
                // type and appends the checksum.
                if (pstFile.MessageStore.PasswordCheckSum > 0)
                {
                    parentDoc.IsDecrypted = true;
                    parentDoc.Password = $"CheckSum:{pstFile.MessageStore.PasswordCheckSum}";

                    if (pstFile.EncryptionType == EncryptionType.Compressible)
                    {
                        parentDoc.EncryptionNotes = "PST file was protected with 'Compressible Encryption'";
                    }
                    else if (pstFile.EncryptionType == EncryptionType.High)
                    {
                        parentDoc.EncryptionNotes = "PST file was protected with 'High Encryption'";
                    }
                    else
                    {
                        parentDoc.EncryptionNotes = "PST file was protected with 'No Encryption'";
                    }
                    parentDoc.EncryptionNotes += $" [Checksum: {pstFile.MessageStore.PasswordCheckSum}]";
                }
            }

            return pstFile;
        }

        void ProcessMessage(DpsEmail target, Item pstItem)
        {
            PstNetPstUtil.SetPstItemMetadata(target, pstItem);

            Independentsoft.Msg.Message msgFile = pstItem.GetMessageFile();
            pstItem = null; //Allow PST Item to be garbage collected

            // IsAnsi was set by SetStoreFormat during the most recent OpenPst.
            target.IsParentStoreAnsi = IsAnsi;

            if (ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk) SaveIndependentsoftMessageToDisk(msgFile, target);

            PstNetPstUtil.SubProcessMessage(target, this, msgFile);

            if (ExpandEmailAttachments && msgFile.Attachments.Count > 0)
            {
                // The offset is reset so that attachment numbering starts at zero for every
                // message.
                _pstItemExpander.CurrentOffset = 0;
                _pstItemExpander.ListContents(target, msgFile);
            }
        }

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            Log.Debug("PstNetPstExpander::ExpandAll - File:{0}", parentDoc.FileTitle);
            // Set before opening, so the flag stays on even when the open fails.
            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

            PstFile parentPst = null;

            try
            {
                try
                {
                    parentPst = OpenPst(parentDoc, parentBuffer);
                }
                catch (MailStoreTimeoutException e1)
                {
                    Log.Warning($"Timeout opening Mailstore - {e1}");
                    // A timeout leaves ExpandAll as an exception for the caller. Any other open
                    // failure is stored on parentDoc, and expansion ends without throwing.
                    throw;
                }
                catch (Exception e2)
                {
                    Log.Warning($"Error opening Mailstore - {e2}");
                    // if the pst failed to open then add the exception to the parent document
                    parentDoc.Exceptions.Add(new ParseException(FileCategory.OutlookStore, SubProcessFlags.Expand, e2.Message, e2));

                    return;
                }

                // support process tracking/progress monitoring (SINGLE-7400)
                if (parentDoc.Depth == 0)
                {
                    // Only the top-level store gets a progress tracker. It is sized from an item
                    // count taken with the Aspose-based helper, and items before StartAtOffset
                    // count as already completed.
                    parentDoc.ContainerProgress = new ContainerCountProgress(parentDoc.Size, AsposePstUtil.GetPstItemsCount(parentDoc, parentBuffer));
                    ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompletedPreviously = StartAtOffset;
                }

                _pstItemExpander = new PstNetPstItemExpander(this);
                ExpandPst(parentDoc, parentPst);
            }
            finally
            {
                // Disposes the opened store on every exit, including cancellation and a rethrown
                // message error.
                parentPst?.Dispose();
            }

            Log.Debug("PstNetPstExpander::ExpandAll END");
        }

        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            // The cached store is not disposed here. It stays open for the next call and is
            // released by Dispose.
            PstFile targetPst = GetCachedPstFileForExpandSingle(parentDoc, parentBuffer);
            Item targetItem = targetPst.GetItem(targetUri.Locator.HexStringToBytes());

            _pstItemExpander = new PstNetPstItemExpander(this);

            // Reanalysed items keep the parent's EmbedOffset, reuse the locator and get a size of
            // 0.
            DpsEmail target = parentDoc.NewEmailFromStore(MailUtil.FileTitleFromSubject(targetItem.Subject), GetPathForItem(targetPst, targetItem.ParentId),
                parentDoc.EmbedOffset, targetUri.Locator, 0);
            target.IsReanalyzedDoc = true;
            DocumentExpanded(target);
            ProcessMessage(target, targetItem);
            return target;
        }

        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            using Stream stream = parentFilePath.OpenRead(parentBuffer);
            using PstFile pst = new PstFile(stream);
            Item item = pst.GetItem(navigator.CurrentPoint.Locator.HexStringToBytes());
            Independentsoft.Msg.Message msg = item.GetMessageFile();

            // At the last navigator point, the message is saved to OutputFile. Otherwise the
            // navigator moves one point deeper, and an item expander continues the walk inside the
            // message.
            if (navigator.IsEndPoint)
            {
                msg.Save(navigator.OutputFile, true);
            }
            else
            {
                navigator.CurrentPointIndex++;
                var expander = new PstNetPstItemExpander(this);
                expander.ExtractFile(msg, navigator, true);
            }
        }
    }
}
