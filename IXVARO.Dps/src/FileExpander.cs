/*
 * Front-end expander that picks a format-specific sub-expander for a document and runs full
 * expansion, single-item expansion or extraction through it. Before each run, PrepareExpander
 * resets the cancel flag and the item list, wires its handlers to the base's CheckForCancel and
 * BeforeDocumentExpanded events, and gives the document its own temp directory. While the
 * sub-expander runs, items collect in ExpandedItems and go to ExpandedBatchAvailable in batches. A
 * false return from a subscriber cancels the run, and FinalizeExpansion flushes whatever remains.
 * The first PST sub-expander of each kind used by ExpandSingle is kept for reuse and released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils;
using VELMELIA.Logging;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.EdaCommon;

namespace IXVARO.Dps
{
    public class FileExpander : ExpanderBase, IDisposable
    {
        /// <summary>
        /// Receives a batch of expanded items and their root document; returning false asks the
        /// expansion to stop.
        /// </summary>
        public delegate bool ExpanderBatchDelegate(IEnumerable<DpsDocument> items, DpsDocument rootItem);

        /// <summary>
        /// Cached PST sub-expanders shared across ExpandSingle calls; they are released only in
        /// Dispose, not after each call.
        /// </summary>
        private CustomEnginePstExpander _customEnginePstExpander;

        private AsposePstExpander _asposeSingleExpander;

        private PstNetPstExpander _pstNetSingleExpander;

        /// <summary>
        /// Set by RequestCancel or by a subscriber returning false; it is reported to the base
        /// through CheckForCancel and reset by PrepareExpander.
        /// </summary>
        private bool _cancelled;

        #region Expander Properties

        /// <summary>
        ///     Number of items to expand before they are sent to the ExpandedBatchAvailable() event.
        /// </summary>
        public int ExpanderBatchSize { get; set; }

        public override Expanders ExpanderType => Expanders.None;

        #endregion Expander Properties

        public DpsDocument ParentItem { get; set; }

        public event ExpanderBatchDelegate ExpandedBatchAvailable;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls from a finalizer do nothing; only explicit disposal releases the cached
            // sub-expanders.
            if (!disposing)
            {
                return;
            }

            VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(_customEnginePstExpander);
            _asposeSingleExpander?.Dispose();
            _pstNetSingleExpander?.Dispose();
        }

        /// <summary>
        /// Only builds a GUID-named path under the cache temp directory; the directory is not
        /// created here.
        /// </summary>
        public static string GenerateUniqueExtractionDirectory()
        {
            return Path.Combine(Paths.EdaOtfCacheTempDir, Guid.NewGuid().ToString());
        }


        public void ExpandAll(string parentFileName)
        {
            // Wraps a file name in a new document with no buffer and starts from the first item.
            ExpandAll(new DpsDocument(parentFileName), null, 0);
        }

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            ExpandAll(parentDoc, parentBuffer, 0);
        }

        /// <summary>
        ///     Selects the appropriate sub-expander for the parent item and starts the expansion process.
        ///     This method kicks off the Production expansion process and allows us to expand a file to an arbitrary
        ///     depth using the appropriate sub-expanders for each type encountered.
        /// </summary>
        public void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer, int resumeAtIndex = 0)
        {
            ExpanderBase expander = null;

            try
            {
                expander = PrepareExpander(parentDoc);

                // resumeAtIndex is passed to the sub-expander as StartAtOffset.
                expander.StartAtOffset = resumeAtIndex;

                expander.ExpandAll(parentDoc, parentBuffer);
            }
            finally
            {
                // The per-run sub-expander is disposed and remaining items are flushed even when
                // expansion throws.
                VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(expander);
                FinalizeExpansion();
            }
        }

        public override DpsDocument ExpandSingle(DpsDocument parentDocument, byte[] parentBuffer, UriPoint targetUri)
        {
            ExpanderBase expander = null;

            try
            {
                Log.Debug("... FileExpander::ExpandSingle - File:{0}\tUri:{1}", parentDocument.CompositeName, targetUri.Locator);

                expander = PrepareExpander(parentDocument);

                // PrepareExpander builds a new sub-expander on every call. For the three PST
                // kinds, the first one is cached and does the work from then on, and any later
                // duplicate is disposed in the finally block.
                if (expander is CustomEnginePstExpander)
                {
                    if (_customEnginePstExpander == null)
                    {
                        _customEnginePstExpander = expander as CustomEnginePstExpander;
                    }

                    return _customEnginePstExpander.ExpandSingle(parentDocument, parentBuffer, targetUri);
                }

                if (expander is AsposePstExpander)
                {
                    if (_asposeSingleExpander == null)
                    {
                        _asposeSingleExpander = expander as AsposePstExpander;
                    }

                    return _asposeSingleExpander.ExpandSingle(parentDocument, parentBuffer, targetUri);
                }

                if (expander is PstNetPstExpander)
                {
                    if (_pstNetSingleExpander == null)
                    {
                        _pstNetSingleExpander = expander as PstNetPstExpander;
                    }

                    return _pstNetSingleExpander.ExpandSingle(parentDocument, parentBuffer, targetUri);
                }

                return expander.ExpandSingle(parentDocument, parentBuffer, targetUri);
            }
            finally
            {
                // Cached expanders must outlive the call, so only an expander that is not one of
                // them is disposed here.
                if (!ReferenceEquals(expander, _customEnginePstExpander) &&
                    !ReferenceEquals(expander, _asposeSingleExpander) &&
                    !ReferenceEquals(expander, _pstNetSingleExpander))
                {
                    VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(expander);
                }
                FinalizeExpansion();
            }
        }

        public override void ExtractFile(string parentFile, byte[] parentBuffer, UriNavigator navigator)
        {
            ExtractFile(parentFile, parentBuffer, navigator, true, false);
        }

        /// <summary>
        /// Extracts the item the navigator points at into its output file, choosing the
        /// sub-expander from the current point's provider; temp files are cleaned afterwards unless
        /// cleanTemp is false.
        /// </summary>
        public void ExtractFile(string parentFile, byte[] parentBuffer, UriNavigator navigator, bool cleanTemp = true, bool isOst2013 = false)
        {
            ExpanderBase expander = null;

            try
            {
                PrepareForExtraction(navigator.OutputFile);

                expander = CreateSubExpander(navigator.CurrentPoint.Provider, isOst2013);

                expander.ExtractFile(parentFile, parentBuffer, navigator);
            }
            finally
            {
                VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(expander);
                if (cleanTemp)
                {
                    CleanTemp(false);
                }
            }
        }

        /// <summary>
        /// Only sets the flag that FileExpander_CheckForCancel returns; the batch handlers also
        /// stop sending once it is set.
        /// </summary>
        public void RequestCancel()
        {
            _cancelled = true;
        }

        /// <summary>
        /// Runs before each document is expanded. With a batch size of 100, once 100 items have
        /// collected, the first 99 are sent and removed and the newest is kept, so each later batch
        /// also holds 99. With a batch size of zero or less, the oldest item is sent alone and
        /// removed.
        /// </summary>
        private void FileExpander_BeforeDocumentExpanded()
        {
            if (ExpanderBatchSize > 0 & ExpandedItems.Count > 0)
            {
                if (ExpandedItems.Count % ExpanderBatchSize == 0)
                {
                    // Once the run is cancelled, items are still removed but are no longer sent.
                    if (!_cancelled)
                    {
                        _cancelled = !ExpandedBatchAvailable(ExpandedItems.Take(ExpandedItems.Count - 1), ParentItem);
                    }
                    ExpandedItems.RemoveRange(0, ExpandedItems.Count - 1);
                }
            }
            else if (ExpandedItems.Count >= 1)
            {
                if (!_cancelled)
                {
                    _cancelled = !ExpandedBatchAvailable(ExpandedItems.Take(1), ParentItem);
                }
                ExpandedItems.RemoveAt(0);
            }
        }

        private bool FileExpander_CheckForCancel()
        {
            return _cancelled;
        }

        private void FinalizeExpansion()
        {
            // Sends every item still held, even a partial batch, then clears the list; with no
            // subscriber the items stay until the next PrepareExpander.
            if (ExpandedBatchAvailable != null)
            {
                if (ExpandedItems.Count > 0)
                {
                    if (!_cancelled)
                    {
                        ExpandedBatchAvailable(ExpandedItems, ParentItem);
                    }
                    ExpandedItems.Clear();
                }
            }
        }

        private ExpanderBase PrepareExpander(DpsDocument parentDoc)
        {
            // Resets per-run state so a reused instance starts with no cancel request and no
            // leftover items.
            _cancelled = false;

            ExpandedItems.Clear();

            ParentItem = parentDoc;

            // Removed before subscribing, so repeated runs on one instance keep a single handler.
            CheckForCancel -= FileExpander_CheckForCancel;
            BeforeDocumentExpanded -= FileExpander_BeforeDocumentExpanded;
            CheckForCancel += FileExpander_CheckForCancel;
            BeforeDocumentExpanded += FileExpander_BeforeDocumentExpanded;

            // Each thread has to have a unique tempDir so we don't stomp on one another
            TempDirectory = Path.Combine(TempDirectoryRoot, parentDoc.Uuid.Trim());
            Directory.CreateDirectory(TempDirectory);

            var expander = CreateSubExpander(parentDoc);

            // Null here means no sub-expander handles this document's type.
            if (expander == null)
            {
                throw new ArgumentException("No matching lister was found for this document.");
            }
            return expander;
        }

        private void PrepareForExtraction(string outputFile)
        {
            // The output path must include a directory; a bare file name is rejected, and the temp
            // directory defaults to a 'Temp' folder beside the output.
            if (string.IsNullOrEmpty(outputFile))
            {
                throw new ArgumentException("No output file was specified");
            }

            if (string.IsNullOrEmpty(Path.GetDirectoryName(outputFile)))
            {
                throw new ArgumentException("Output file appears to be invalid (looks like its just a filename)");
            }

            var outputDir = Path.GetDirectoryName(outputFile);

            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            // A TempDirectory that is already set, such as one from PrepareExpander, is kept.
            if (string.IsNullOrEmpty(TempDirectory))
            {
                TempDirectory = Path.Combine(outputDir, "Temp");
            }

            if (!Directory.Exists(TempDirectory))
            {
                Directory.CreateDirectory(TempDirectory);
            }
        }
    }
}
