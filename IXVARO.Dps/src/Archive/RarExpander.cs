/*
 * Expands RAR archives through the NUnrar library, reading the container from a buffer or from its
 * working file. ExpandAll walks the entries in order and turns each non-directory entry into a
 * child document. Unless the run only inventories, it then writes the entry to a temp file or
 * inflates it into memory, and passes it to SubProcessArchiveEntry. ExpandSingle and ExtractFile
 * reopen the archive and pick one entry by a one-based locator, the same numbering ExpandAll
 * assigns. CurrentOffset holds that entry number and DpsDocFromRarEntry stamps it onto each child,
 * so it must be set before that call. NUnrar password failures are recognised by their message
 * text and become encryption flags rather than errors.
 */
using IXVARO.Dps.ContainerProgress;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.FileIdentification;
using NUnrar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.Dps.Archive
{
    public class RarExpander : ArchiveExpanderBase
    {
        /// <summary>
        /// Exact message NUnrar raises for a password-protected entry; InflateEntry and
        /// ExtractEntry compare it with == to turn that failure into EncryptedFileException.
        /// </summary>
        private const string NunrarEncryptedEntryMessage = "Entry is password protected and cannot be extracted.";
        /// <summary>
        /// Start of the message seen when the archive headers cannot be read; ExpandAll matches it
        /// case-insensitively with StartsWith and treats a match as a fully encrypted archive.
        /// </summary>
        private readonly string NunrarEncryptedArchivePrefix = "Invalid Rar Header:";

        public override Expanders ExpanderType
        {
            get { return Expanders.RarExpander; }
        }

        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            Log.Info("RarExpander::ExpandAll - File:{0}", parent.FullPath);

            // The outer try covers opening the stream; the inner try covers reading headers and
            // walking entries, so a header failure becomes an encryption flag or a
            // ListingException, while a failure to open becomes a ParseException.
            try
            {
                using (Stream archiveS = parent.WorkingFile.OpenRead(parentBuffer))
                {
                    try
                    {
                        var entries = RarArchive.Open(archiveS).Entries;
                        // The parent is marked as expanded once the headers are read and before
                        // any entry is handled, so the flag stays even if a later entry fails.
                        parent.AppliedProcesses |= SubProcessFlags.Expand;

                        // Only a top-level container starts a size tracker; nested ones keep
                        // whatever ContainerProgress they already have, and the progress updates
                        // below skip it when it is null.
                        if (parent.Depth == 0)
                            parent.ContainerProgress = new ContainerSizeProgress(parent.Size, parent.Size);

                        // With no listing sub-processes requested, entries are only recorded and
                        // never extracted; shouldInventoryContainer leads to the same path when
                        // ShouldInventoryContainer decides so from the archive size, MaxBuffer,
                        // the entry count and MinContainerInventoryEntries.
                        var inventoryOnly = ListingSubProcesses == SubProcessFlags.None;
                        var shouldInventoryContainer = !inventoryOnly &&
                            ShouldInventoryContainer(parent.Size, MaxBuffer, entries.Count, MinContainerInventoryEntries);

                        // Offsets are one-based, so a StartAtOffset of 0 or below is raised to 1
                        // and every entry is handled.
                        if (StartAtOffset < 1) StartAtOffset = 1;
                        Log.Info("{0} items #{1} to #{2}", inventoryOnly || shouldInventoryContainer ? "Inventorying" : "Processing",
                            StartAtOffset, entries.Count);
                        foreach (var rarEntry in entries)
                        {
                            if (Cancelled)
                                break;

                            // CurrentOffset counts every entry, directories included, so the
                            // numbers line up with Entries.ElementAt(Locator - 1) in ExpandSingle
                            // and ExtractFile; with the count starting at 0 and StartAtOffset 5,
                            // entries 1 to 4 only pulse and are skipped.
                            CurrentOffset++;
                            if (CurrentOffset < StartAtOffset)
                            {
                                // Pulses keep progress reporting alive while earlier entries are
                                // skipped on resume.
                                OnPulse(null);
                                continue;
                            }

                            // Directories take a number but get no document.
                            if (rarEntry.IsDirectory)
                                continue;

                            if (inventoryOnly || shouldInventoryContainer)
                                Log.Debug("[RAR-ENTRY  Inventory]  Index:{0}", CurrentOffset);
                            else
                                Log.Debug("[RAR-ENTRY  Start]  Index:{0}   Location:{1}", CurrentOffset, parent.CompositeName);

                            // The document is created and announced through DocumentExpanded
                            // before any extraction, so an entry that later fails is still listed,
                            // with its error or encryption flag attached.
                            var doc = DpsDocFromRarEntry(parent, rarEntry, shouldInventoryContainer, isReanalyzedDoc: false);

                            DocumentExpanded(doc);

                            if (!(inventoryOnly || shouldInventoryContainer))
                            {
                                byte[] fileData = null;
                                try
                                {
                                    // Entries flagged by ExtractionRequired are written into a
                                    // unique temp directory and read later through
                                    // doc.WorkingFile; the rest are inflated into memory and
                                    // passed on as fileData.
                                    if (ExtractionRequired(doc))
                                    {
                                        var targetDir = GenerateUniqueTemp();
                                        ExtractEntry(rarEntry, doc, targetDir);
                                    }
                                    else
                                    {
                                        fileData = InflateEntry(rarEntry);
                                    }
                                }
                                catch (EncryptedFileException)
                                {
                                    // An encrypted entry is flagged and skipped, so it gets no
                                    // sub-processing and no progress credit for its compressed
                                    // size.
                                    doc.IsEncrypted = true;
                                    doc.EncryptionNotes = @"RAR entry is password protected";
                                    continue;
                                }
                                catch (Exception e)
                                {
                                    // Any other extraction failure is recorded on the child, not
                                    // the parent, and the loop moves on to the next entry.
                                    doc.Exceptions.Add(new ListingException(ExpanderType,
                                        $"Error extracting file! Index:{CurrentOffset}  File:{doc.FileTitle}", e));

                                    Log.Error($"Error extracting file!  Parent:{parent.FileTitle}  Index:{CurrentOffset}  File:{doc.FileTitle}{Environment.NewLine}" + e);
                                    continue;
                                }

                                try
                                {
                                    // fileData is null when the entry went to disk; a start offset
                                    // of 0 processes the child from its beginning.
                                    SubProcessArchiveEntry(doc, fileData, 0);
                                    Log.Debug("[RAR-ENTRY  End]  Index:{0}   Location:{1}", CurrentOffset, parent.CompositeName);
                                }
                                catch (Exception e)
                                {
                                    // Failures inside the child's own processing stay on the child
                                    // and do not stop the loop; progress is still credited below.
                                    doc.Exceptions.Add(new ListingException(ExpanderType,
                                        "Error processing child of " + doc.FileTitle, e));

                                    Log.Error("Error processing child of File:" + doc.FileTitle + Environment.NewLine + e);
                                }

                                // Progress advances by compressed bytes, matching a total taken
                                // from the archive's size.
                                if (parent.ContainerProgress != null)
                                    ((ContainerSizeProgress)parent.ContainerProgress).TotalSizeCompleted +=
                                        rarEntry.CompressedSize;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A header-level failure ends the loop; if its message starts with the
                        // NUnrar header prefix, the archive is read as having encrypted file names
                        // and is flagged instead of reported as an error.
                        if (e.Message.StartsWith(NunrarEncryptedArchivePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            parent.IsEncrypted = true;
                            parent.EncryptionNotes = @"RAR file fully protected (filenames encrypted)";
                        }
                        else
                        {
                            parent.Exceptions.Add(new ListingException(ExpanderType, e.Message, e));
                            Log.Error($"Error extracting file from RAR!  Parent:{parent.FileTitle}  Index:{CurrentOffset}" +
                                      Environment.NewLine + e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the stream cannot be opened, or when anything escapes the inner
                // handler; the failure is recorded on the parent as a ParseException.
                parent.Exceptions.Add(new ParseException(FileCategory.Rar,
                    SubProcessFlags.Expand, "Failed to open rar file.", e));

                Log.Error($"Failed to open archive file [{parent.OriginalFile}] || [{parent.WorkingFile}]" +
                          Environment.NewLine + e);
            }

            Log.Debug("RarExpander::ExpandAll END");
        }

        public override void ExtractFile(string fileName, byte[] buffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            using (Stream archiveS = fileName.OpenRead(buffer))
            {
                var archive = RarArchive.Open(archiveS);
                // The navigator's Locator is one-based, so Locator "3" selects ElementAt(2).
                var entry = archive.Entries.ElementAt(
                    Convert.ToInt32(navigator.CurrentPoint.Locator) - 1);

                // At the last point the entry is written straight to OutputFile, and its
                // modification time is stored on the point (default DateTime when the entry has
                // none).
                if (navigator.IsEndPoint)
                {
                    navigator.CurrentPoint.LastMod = GetLastModForEntry(entry.LastModifiedTime.GetValueOrDefault());
                    navigator.CurrentPoint.DateSource = DocDateSource.ArchiveEntry;
                    entry.ExtractToFile(navigator.OutputFile);
                    return;
                }

                // Advancing the navigator makes the nested point current, and its Provider picks
                // the sub-expander, while PreviousPoint still names this entry.
                navigator.CurrentPointIndex++;
                ExpanderBase subExp = CreateSubExpander(navigator.CurrentPoint.Provider);

                // When the entry need not go to disk and the sub-expander accepts buffers, it gets
                // the bytes in memory; otherwise the entry is written to a temp file, recorded on
                // the point, and the sub-expander reads that path.
                if (!ExtractionRequired(entry.Size, entry.CompressedSize) && subExp.SupportsBufferedInput)
                    subExp.ExtractFile(navigator.PreviousPoint.CompositeName, InflateEntry(entry), navigator);
                else
                {
                    string tempFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                    entry.ExtractToFile(tempFile);
                    navigator.CurrentPoint.TempFile = tempFile;

                    subExp.ExtractFile(tempFile, null, navigator);
                }

                // The sub-expander is disposed before the archive stream closes.
                subExp.DisposeIfDisposable();
            }
        }

        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            using (Stream rarS = parentDoc.WorkingFile.OpenRead(parentBuffer))
            {
                var rar = RarArchive.Open(rarS);
                // Setting CurrentOffset from the one-based locator before DpsDocFromRarEntry gives
                // the reanalysed document the same index ExpandAll gave it.
                CurrentOffset = Convert.ToInt32(targetUri.Locator);
                var rarEntry = rar.Entries.ElementAt(CurrentOffset - 1);
                // The document is marked as reanalysed and never as inventory-only.
                var doc = DpsDocFromRarEntry(parentDoc, rarEntry, false, true);

                DocumentExpanded(doc);

                try
                {
                    byte[] fileData = null;
                    if (ExtractionRequired(doc))
                    {
                        var targetDir = GenerateUniqueTemp();
                        ExtractEntry(rarEntry, doc, targetDir);
                    }
                    else
                    {
                        fileData = InflateEntry(rarEntry);
                    }

                    // ResumeAtOffset is passed through so processing of a nested container can
                    // restart at a later entry.
                    SubProcessArchiveEntry(doc, fileData, targetUri.ResumeAtOffset);
                }
                catch (EncryptedFileException)
                {
                    doc.IsEncrypted = true;
                    doc.EncryptionNotes = @"RAR entry is password protected";
                }
                catch (Exception e)
                {
                    doc.Exceptions.Add(new ListingException(ExpanderType,
                        $"Error expanding document. Parent:{parentDoc.FileTitle}  Offset:{CurrentOffset}  File:{doc.FileTitle}", e));

                    Log.Error($"Error expanding document. Parent:{parentDoc.FileTitle}  Offset:{CurrentOffset}  File:{doc.FileTitle}" +
                              Environment.NewLine + e);
                }

                // Progress is credited for this entry even when extraction or processing failed.
                if (parentDoc.ContainerProgress != null)
                    ((ContainerSizeProgress)parentDoc.ContainerProgress).TotalSizeCompleted +=
                        rarEntry.CompressedSize;

                return doc;
            }
        }

        /// <summary>
        /// Allocates exactly the entry's uncompressed size and writes into a fixed-size
        /// MemoryStream, so output longer than Size throws instead of growing; a Size of 1024
        /// yields a 1024-byte array.
        /// </summary>
        private static byte[] InflateEntry(RarArchiveEntry rarEntry)
        {
            try
            {
                var buffer = new byte[rarEntry.Size];
                using (MemoryStream unzipped = new MemoryStream(buffer))
                    rarEntry.WriteTo(unzipped);

                return buffer;
            }
            catch (RarExtractionException rarE)
            {
                Log.Warning("Error inflating Rar file " + rarEntry.FilePath + ": " + rarE);
                // Only the exact password message becomes EncryptedFileException; other NUnrar
                // errors are rethrown with their stack intact.
                if (rarE.Message == NunrarEncryptedEntryMessage)
                    throw new EncryptedFileException(rarE.Message);

                throw;
            }
        }

        /// <summary>
        /// Writes the entry to a uniquely named file in extractionDir: doc.TempFile is assigned,
        /// then the entry is extracted to doc.WorkingFile. NUnrar errors keep their type or become
        /// EncryptedFileException, and any other exception is wrapped in ExtractionException.
        /// </summary>
        private static void ExtractEntry(RarArchiveEntry rarEntry, DpsDocument doc, string extractionDir)
        {
            try
            {
                doc.TempFile = Path.Combine(extractionDir, GenerateUniqueFileName(doc.FileTitle));
                rarEntry.ExtractToFile(doc.WorkingFile);
            }
            catch (RarExtractionException rarE)
            {
                Log.Warning("Error extracting Rar entry for file " + doc.FileTitle + ": " + rarE);
                if (rarE.Message == NunrarEncryptedEntryMessage)
                    throw new EncryptedFileException(rarE.Message);

                throw;
            }
            catch (Exception ex)
            {
                Log.Warning("Error extracting Rar entry: " + ex);
                throw new ExtractionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the child from the entry's file name, folder, compressed and uncompressed sizes
        /// and last-modified time, numbered with the current CurrentOffset, so callers must set
        /// that first; a missing timestamp is passed on as default DateTime.
        /// </summary>
        private DpsDocument DpsDocFromRarEntry(DpsDocument parent, RarArchiveEntry rarEntry, bool shouldInventoryContainer, bool isReanalyzedDoc)
        {
            var entryLM = GetLastModForEntry(rarEntry.LastModifiedTime.GetValueOrDefault());
            var doc = parent.NewArchiveEntry(rarEntry.FilePath.GetFileNameSafe(), rarEntry.FilePath.GetDirectoryNameSafe(), CurrentOffset,
                            rarEntry.CompressedSize, rarEntry.Size, string.Empty, entryLM, null);

            if (shouldInventoryContainer)
                doc.AppliedProcesses |= SubProcessFlags.ContainerInventory;
            doc.IsReanalyzedDoc = isReanalyzedDoc;
            return doc;
        }
    }
}
