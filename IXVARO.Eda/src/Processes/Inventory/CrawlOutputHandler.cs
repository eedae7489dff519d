/*
 * Collects file records reported by a crawler into batches and writes each batch to the case
 * inventory on a background task, so scanning goes on while the previous batch is stored.
 * DirectoryChange must come before the files of that directory, since each file takes the current
 * directory ID. A wait handle lets just one write run at a time: QueueCommit waits on it before
 * starting a task, and Commit signals it when the write ends. A write failure is kept and rethrown
 * on the crawler's thread by the next QueueCommit or by CrawlComplete.
 */
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Eda.Data;
using IXVARO.Eda.Processes.Inventory.Crawlers;
using IXVARO.EdaCommon.Util;
using IXVARO.EdaData;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXVARO.Eda.Processes.Inventory
{
    internal class CrawlOutputHandler : ICrawler
    {
        private readonly InventoryProcessor _controller = null;
        private readonly DirectoryWriter _dirWriter;
        private readonly bool ExcludeUfdr;

        /// <summary>
        /// Set by Commit on the background task and read on the crawler thread;
        /// _prevCommitException holds the failure already thrown, so CheckException throws each
        /// distinct failure one time.
        /// </summary>
        private Exception _commitException = null;
        private Exception _prevCommitException = null;
        private int _crawled = 0;
        private int _custodianId = 0;
        private int _directories = 0;
        private int _directoryId = 0;
        private IEnumerable<string> _excludedFolders = null;
        private int _agentInstanceId;
        private int _sourceId = 0;
        private string _startDir;
        private IFileIdentificationProvider _fileTypeProvider = null;
        private int _processingSessionId;

        /// <summary>
        /// Used on the crawler thread; each queued batch gets its own copy, so this list can be
        /// cleared at once while the task still writes the copy.
        /// </summary>
        private List<CrawledFile> _pendingItems = new List<CrawledFile>();
        /// <summary>
        /// Signaled when no write is running; starting signaled lets the first QueueCommit pass
        /// without waiting.
        /// </summary>
        private AutoResetEvent _writeWaitHandle = new AutoResetEvent(true);

        public CrawlOutputHandler(InventoryProcessor controller, int agentInstanceId, int sourceId, int custodianId, int procSessId, IFileIdentificationProvider fileTypeProvider, bool excludeUfdr, IEnumerable<string> excludedFolders = null)
        {
            _writeWaitHandle.Set();
            _crawled = 0;
            _commitException = null;
            _prevCommitException = null;
            _controller = controller;
            _sourceId = sourceId;
            _agentInstanceId = agentInstanceId;
            _custodianId = custodianId;
            _dirWriter = new DirectoryWriter(_controller.EdaCase);
            ExcludeUfdr = excludeUfdr;
            _excludedFolders = excludedFolders;
            _fileTypeProvider = fileTypeProvider;
            _processingSessionId = procSessId;
        }

        public bool CancelCrawl => _controller.IsCancelled();

        public TimeSpan TotalWriteTime { get; set; }

        public void CrawlStarted(string directory)
        {
            _startDir = directory;
        }

        public void CrawlComplete()
        {
            // Flushes the last partial batch before waiting, so files after the final full batch
            // are written too.
            if (_pendingItems.Count > 0)
            {
                QueueCommit(new List<CrawledFile>(_pendingItems));
                _pendingItems.Clear();
            }

            // Blocks until the last write has signaled, so a failure it stored is seen before
            // returning.
            _writeWaitHandle.WaitOne();

            if (_commitException != null)
            {
                // Unlike CheckException, this rethrows a failure even if it was already thrown
                // once.
                throw _commitException;
            }
        }

        public void FileCrawled(string directory, string filename, long size, int attributes, DateTime created,
            DateTime lastWrite, DateTime lastAccessed)
        {
            // The extension check and file identification use the RemoveLongPath form of the path,
            // while the record keeps the directory as given.
            string fullPath = Path.Combine(directory.RemoveLongPath(), filename);

            string fileExtension = Path.GetExtension(fullPath);

            if (ExcludeUfdr && fileExtension.Equals(".ufdr", StringComparison.OrdinalIgnoreCase))
            {
                Log.Debug($"Excluding UFDR file '{fullPath}' from inventory.");
                return;
            }

            // The counter rises only for files that are kept, so excluded UFDR files use no
            // number; the first kept file gets 1.
            CrawledFile cf = new CrawledFile
            {
                Uuid = UuidGen.CreateUuid(_agentInstanceId, _sourceId, 0, ++_crawled),
                DirectoryId = _directoryId,
                SourceId = _sourceId,
                CustodianId = _custodianId,
                Filename = filename,
                Directory = directory,
                FileSize = size,
                Attributes = attributes,
                Created = created,
                LastMod = lastWrite,
                LastAccessed = lastAccessed,
            };

            if (_controller.EdaCase.Properties.InventoryPerformFileIdent)
            {
                FileTypeIdentificationResult fileTypeIdentificationResult = _fileTypeProvider.IdentifyFileType(fullPath);
                cf.FileType = fileTypeIdentificationResult.FileType;
                cf.FileTypeDesc = fileTypeIdentificationResult.FileTypeDescription;
                cf.FileCat = (int)fileTypeIdentificationResult.FileCategory;
                cf.MimeType = fileTypeIdentificationResult.MimeType;
            }

            // add file to the batch
            _pendingItems.Add(cf);

            // only commit when there's enough items in the pending batch
            if (_pendingItems.Count >= _controller.EdaCase.Properties.InventoryWriteBatchSize)
            {
                // Example: with a batch size of 500, the 500th file starts a write of all 500 and
                // empties the list; a size of 1 or less writes each file alone.
                _controller.UpdateProcess(false);
                QueueCommit(new List<CrawledFile>(_pendingItems));
                _pendingItems.Clear();
            }
        }

        public void DirectoryChange(string directoryName)
        {
            // Each later FileCrawled call tags its files with this ID until the next directory
            // change.
            _directoryId = _dirWriter.LogDirectory(directoryName);
            _directories++;
            _controller.UpdateProcess(false);
        }

        public void CrawlError(Win32CrawlException cex)
        {
            Log.Error(cex.ToLogMessage());
            // The error is recorded against the source, and the crawl is not stopped here.
            _controller.EdaCase.ExceptionsModel.AddInventoryException(_sourceId, _agentInstanceId, EdaExceptionCategory.Unknown, EdaExceptionType.SourceInventory, cex.Filename, cex.Message, cex.ToString(), _processingSessionId);
        }

        public bool IsDirectoryFiltered(string directory)
        {
            // Matching uses default string equality, so a directory must equal an entry exactly,
            // including case.
            if (_excludedFolders != null && _excludedFolders.Contains(directory))
            {
                Log.Info($"Filtered directory encountered ({directory}). No contents will be inventoried.");
                return true;
            }

            return false;
        }

        private void Commit(InventoryWriter writer, List<CrawledFile> items)
        {
            try
            {
                var sw = Stopwatch.StartNew();
                writer.WriteItems(items);
                // Grows only when the write succeeds, since a throwing write skips this line.
                TotalWriteTime += sw.Elapsed;
            }
            catch (Exception ex)
            {
                _commitException = ex;
            }
            finally
            {
                // Signaled in finally so a failed write does not leave QueueCommit or
                // CrawlComplete waiting.
                _writeWaitHandle.Set();
            }
        }

        /// <summary>
        /// Returns without writing when cancelled or after a failure already thrown; a new failure
        /// is thrown from CheckException instead.
        /// </summary>
        private void QueueCommit(List<CrawledFile> items)
        {
            if (_controller.IsCancelled())
            {
                return;
            }

            if (CheckException())
            {
                return;
            }

            // Waits for the previous write to finish, keeping at most one write in flight.
            _writeWaitHandle.WaitOne();

            if (_controller.IsCancelled())
            {
                // Signal again because this path starts no task that would do it.
                _writeWaitHandle.Set();
                return;
            }

            if (_commitException != null)
            {
                // The failed write already signaled and this wait consumed it; signaling again
                // keeps a later wait from blocking when no task will run.
                _writeWaitHandle.Set();
            }

            if (CheckException())
            {
                return;
            }

            InventoryWriter writer = new InventoryWriter(_controller.EdaCase);

            // Commit signals the handle in its finally block when this task ends.
            Task t = new Task(() =>
            {
                Commit(writer, items);
            });

            t.Start();
        }

        /// <summary>
        /// Returns false when no write has failed, true when the failure was already thrown, and
        /// throws it the first time it is seen.
        /// </summary>
        private bool CheckException()
        {
            if (_commitException == null)
            {
                return false;
            }

            if (_commitException == _prevCommitException)
            {
                return true;
            }

            _prevCommitException = _commitException;
            throw _commitException;
        }
    }
}
