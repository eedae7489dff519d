/*
 * Expands structured-storage (compound) files into their embedded documents for listing, and
 * extracts one embedded document on request by following a backslash-separated storage path.
 * ExpandAll walks the root storages and hands each to ExpandStorage. ExpandStorage recurses
 * depth-first until DetectEmbeddingMethod recognises a storage. TryExtractFromStorage then turns
 * that storage into bytes and a file title. ExtractFile resolves a locator with FindStorage,
 * extracts the same way, and either saves the result or passes it to the next expander named by
 * the navigator. PowerPoint slide files are handed to a separate PowerPoint expander on both
 * paths.
 */
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using Independentsoft.IO.StructuredStorage;
using IXVARO.Dps.FormatHelpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.Dps.Compound
{
    public class BiffExpander : CompoundExpanderBase
    {
        /// <summary>
        /// Names of entries dropped when a storage is cloned into a standalone compound file,
        /// compared case-insensitively in CloneStorage.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> ExcludeStreams = new System.Collections.Generic.HashSet<string> {
            "\00002OLEPRES", "\x0003MAILSTREAM"
        };

        public override Expanders ExpanderType { get { return Expanders.BiffExpander; } }
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            if (ExpandCompoundDocuments == false) return;
            // The Expand flag is set before the compound check, so a non-compound document still
            // records that expansion was applied; it stays unset only when expansion is switched
            // off.
            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
            if (parentDoc.IsCompound == false) return;

            try
            {
                // Even if the we don't support the particular format (e.g. Visio), assume based on the type of root directory
                // entries that it should be a compound file. This is a big assumption, but there is no way for us to determine it unless
                // we have a special expander that can handle that particular property.
                if (parentDoc.FileType == IXVARO.FileIdentification.WellKnownFileType.MsPowerPointSlidesOle)
                {
                    // The whole PowerPoint slides file goes to the PowerPoint expander, which does
                    // the listing instead of this class; the sub-expander is disposed once it
                    // returns.
                    var ppt = CreateSubExpander(Expanders.BiffPowerPointExpander, false);
                    ppt.ExpandAll(parentDoc, parentBuffer);
                    GCHelper.DisposeIfDisposable(ppt);
                    return;
                }

                using (var fileStream = parentDoc.WorkingFile.OpenRead(parentBuffer))
                {
                    var cf = new CompoundFile(fileStream);
                    // Only storages directly under the root are visited; streams at root level are
                    // ignored. Each storage name starts the locator path that ExtractFile later
                    // resolves.
                    var storages = cf.Root.DirectoryEntries.OfType<Independentsoft.IO.StructuredStorage.Storage>();
                    foreach (var storage in storages)
                    {
                        var parentStoragePath = storage.Name;
                        ExpandStorage(parentDoc, storage, parentStoragePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is recorded on the document rather than rethrown, and entries already
                // reported by earlier storages remain listed.
                parentDoc.Exceptions.Add(new ListingException(Expanders.BiffExpander, ExpandErrorMessage, ex));
            }
        }

        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            // Locators with the "ppt:" prefix belong to the PowerPoint expander and are delegated
            // whole.
            if (navigator.CurrentPoint.Locator.StartsWith("ppt:"))
            {
                var subExp = CreateSubExpander(Expanders.BiffPowerPointExpander, false);
                subExp.ExtractFile(parentFileName, parentBuffer, navigator);
                GCHelper.DisposeIfDisposable(subExp);
                return;
            }


            // locator - direct compound (e.g. storage01\Root Entry\Package_Stream)
            // locator - hybrids (e.g. storage01\Root Entry\Contents\bdoc:path)
            DecryptFileForExtractionIfEncrypted(ref parentFileName, ref parentBuffer, navigator);

            using (var fileStream = parentFileName.OpenRead(parentBuffer))
            {
                var cf = new Independentsoft.IO.StructuredStorage.CompoundFile(fileStream);

                // Resolves the locator segment by segment, e.g. "storage01\Root
                // Entry\Package_Stream" must match nested storages at each step.
                var stg = FindStorage(cf, navigator.CurrentPoint.Locator);
                if (stg == null) throw new NullReferenceException("Unable to locate storage @ " + navigator.CurrentPoint.Locator);

                EmbeddedFile embed;
                // This uses the same detection and extraction as listing, so a storage listed by
                // ExpandStorage yields identical bytes here.
                if (TryExtractFromStorage(stg, out embed))
                {
                    if (navigator.IsEndPoint) // Just save the file.
                    {
                        File.WriteAllBytes(navigator.OutputFile, embed.Data);

                        // Catch hidden excel workbook sheets
                        UnHideExcelWorkbookIfRequired(navigator.OutputFile);
                        return;
                    }

                    // After the increment, CurrentPoint describes the embedded document's expander
                    // and PreviousPoint is the storage just extracted, whose name is used for the
                    // temp file.
                    navigator.CurrentPointIndex++;
                    var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);
                    // Small data goes to the sub-expander in memory when it accepts buffers.
                    // Otherwise the bytes are written to a temp file, recorded on the navigator
                    // point, and a null buffer is passed.
                    if (ExtractionRequired(embed.Data.LongLength) == false && subExpander.SupportsBufferedInput)
                    {
                        subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, embed.Data, navigator);
                    }
                    else
                    {
                        var tempName = GenerateUniqueFileName(navigator.PreviousPoint.CompositeName);
                        var fullTempPath = Path.Combine(TempDirectory, tempName);
                        File.WriteAllBytes(fullTempPath, embed.Data);
                        navigator.CurrentPoint.TempFile = fullTempPath;
                        subExpander.ExtractFile(fullTempPath, null, navigator);
                    }
                    GCHelper.DisposeIfDisposable(subExpander);
                    return;
                }

                // Reached when the storage exists but no embedding method is recognised or the
                // extracted data is empty.
                throw new ExtractionException($"Failed to extract compound (Biff) file from ({parentFileName}) using path: {navigator.CurrentPoint.Locator}");
            }
        }

        internal static bool TryExtractFromStorage(Storage stg, out EmbeddedFile embed)
        {
            return TryExtractFromStorage(stg.DirectoryEntries, out embed);
        }

        /// <summary>
        /// Errors in detection are caught here too, so any failure yields false with a blank
        /// EmbeddedFile.
        /// </summary>
        internal static bool TryExtractFromStorage(DirectoryEntryList entries, out EmbeddedFile embed)
        {
            embed = new EmbeddedFile();
            try
            {
                var embedMethod = DetectEmbeddingMethod(entries);
                return TryExtractFromStorage(entries, out embed, embedMethod);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static bool TryExtractFromStorage(DirectoryEntryList entries, out EmbeddedFile embed, EmbeddingMethods embedMethod)
        {
            return TryExtractFromStorage(entries, out embed, embedMethod, "");
        }

        internal static bool TryExtractFromStorage(DirectoryEntryList entries, out EmbeddedFile embed, EmbeddingMethods embedMethod, string progId)
        {
            embed = new EmbeddedFile();
            try
            {
                // An empty or whitespace progId is looked up from the storage's CompObj
                // information, which feeds the default title below.
                if (string.IsNullOrWhiteSpace(progId))
                {
                    progId = OleHelper.GetProgIdFromCompObj(entries);
                }

                embed.EmbeddingMethod = embedMethod;
                embed.FileTitle = GetDefaultFileTitle(progId, embedMethod);

                // Whole-storage formats are re-saved as a standalone compound file containing the
                // storage's entries.
                if (embedMethod == EmbeddingMethods.BiffStorage || embedMethod == EmbeddingMethods.ExcelBiffStorage)
                {
                    embed.Data = CloneStorage(entries);
                }
                else if (embedMethod == EmbeddingMethods.VisioStorage)
                {
                    embed.Data = CloneStorage(entries);
                }
                else if (embedMethod == EmbeddingMethods.Package)
                {
                    var buffer = GetBytesFromStream(entries, "Package");
                    if (buffer != null)
                        embed.Data = buffer;
                }
                else if (embedMethod == EmbeddingMethods.PackageStream)
                {
                    var buffer = GetBytesFromStream(entries, "Package_Stream");
                    if (buffer != null)
                        embed.Data = buffer;
                }
                else if (embedMethod == EmbeddingMethods.Ole10Native)
                {
                    var buffer = GetBytesFromStream(entries, "\x1OLE10NATIVE");
                    // The stream starts with a four-byte length read by BitConverter, followed by
                    // the payload. With a 100-byte stream and length 96, bytes 4 to 99 are copied.
                    // A length of 200 fails the bounds check, leaving Data null, so false is
                    // returned.
                    if (buffer != null && buffer.Length >= 4)
                    {
                        var len = BitConverter.ToInt32(buffer, 0);
                        if (len >= 0 && len <= buffer.Length - 4)
                        {
                            embed.Data = new byte[len];
                            Buffer.BlockCopy(buffer, 4, embed.Data, 0, embed.Data.Length);
                        }
                    }
                }
                else if (embedMethod == EmbeddingMethods.Ole10Package)
                {
                    var pkg = new Ole10Package();
                    // On success the package supplies its own file title, replacing the default
                    // from the progId.
                    if (Ole10Package.TryParse(entries, out pkg))
                    {
                        embed.FileTitle = pkg.FileTitle;
                        embed.Data = pkg.Data;
                    }
                }
                else if (embedMethod == EmbeddingMethods.Acrobat || embedMethod == EmbeddingMethods.ContentsStream)
                {
                    var buffer = GetBytesFromStream(entries, "Contents");
                    if (buffer != null)
                        embed.Data = buffer;
                }
                else if (embedMethod == EmbeddingMethods.OutlookFileAttach)
                {
                    // The Attachment stream is tried first and AttachContents is the fallback. The
                    // title from AttachDesc replaces the default only when that stream exists and
                    // yields a non-empty name.
                    var buffer = GetBytesFromStream(entries, "Attachment");
                    if (buffer == null)
                        buffer = GetBytesFromStream(entries, "AttachContents");
                    if (buffer != null)
                    {
                        var attachDesc = OleHelper.FindStream(entries, "AttachDesc");
                        if (attachDesc != null)
                        {
                            var fname = OleAttachDesc.GetFileName(attachDesc.GetStream());
                            if (string.IsNullOrEmpty(fname) == false)
                                embed.FileTitle = fname;
                        }
                        embed.Data = buffer;
                    }
                }
                else if (embedMethod == EmbeddingMethods.MailMessageAttachment)
                {
                    // The MAPIMessage substorage is cloned on its own into a new compound file;
                    // without it Data stays null.
                    var stg = FindStorage(entries, "MAPIMessage");
                    if (stg != null)
                    {
                        embed.Data = CloneStorage(stg.DirectoryEntries);
                    }
                }

                // Success requires at least one byte, so an empty extraction is reported the same
                // as a failure.
                return (embed.Data != null && embed.Data.Any());
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ExpandStorage(DpsDocument parentDoc, Storage parentStorage, string storagePath)
        {
            // A storage with a recognised embedding is treated as a leaf. If its extraction then
            // fails, nothing is reported and its children are not searched either.
            var embedMethod = DetectEmbeddingMethod(parentStorage.DirectoryEntries);
            if (embedMethod != EmbeddingMethods.None)
            {
                EmbeddedFile newEmbed = new EmbeddedFile();

                if (TryExtractFromStorage(parentStorage.DirectoryEntries, out newEmbed, embedMethod))
                {
                    string tempDir = "";
                    var nextOffset = ++CurrentOffset;
                    var fileLocator = storagePath;
                    if (string.IsNullOrEmpty(parentDoc.Password) == false)
                    {
                        // A document password is prefixed to the locator, separated by a vertical
                        // tab, so extraction can later decrypt the parent.
                        fileLocator = string.Format("{0}\v{1}", parentDoc.Password, fileLocator);
                    }
                    var newDoc = parentDoc.NewCompoundDocumentEntry(newEmbed.FileTitle, CurrentOffset, fileLocator, newEmbed.Data.Length);

                    ImproveFileTitleIfPossible(newDoc, newEmbed.Data);

                    // Once the bytes are on disk, Data is nulled, so SubProcessArchiveEntry below
                    // receives null; otherwise it receives the bytes in memory.
                    if (ListingSubProcesses != SubProcessFlags.None && ExtractionRequired(newDoc))
                    {
                        if (string.IsNullOrEmpty(tempDir)) tempDir = GenerateUniqueTemp();
                        var fullTempPath = Path.Combine(tempDir, ExpanderBase.GenerateUniqueFileName(newEmbed.FileTitle));
                        File.WriteAllBytes(fullTempPath, newEmbed.Data);
                        newDoc.TempFile = fullTempPath; // can only set this AFTER we know for sure that we need to extract it -- this ensures the cleanup happens at the right time :)
                        newEmbed.Data = null;
                    }
                    DocumentExpanded(newDoc);
                    SubProcessArchiveEntry(newDoc, newEmbed.Data);
                    return; // no need to iterate over child entries...
                }
            }
            else
            {
                var storagesInParent = parentStorage.DirectoryEntries.OfType<Storage>();

                // No embed found, look in children...
                foreach (var childStg in storagesInParent)
                {
                    if (Cancelled) return;
                    // Child locators append the storage name with a backslash, matching the
                    // separator FindStorage splits on.
                    ExpandStorage(parentDoc, childStg, string.Format(@"{0}\{1}", storagePath, childStg.Name));
                }
            }
        }

        private static Storage FindStorage(CompoundFile compDoc, string path)
        {
            // Empty segments are dropped, so leading or doubled backslashes are ignored. An empty
            // path has no segments and returns null.
            var pathPart = path.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            var dirs = compDoc.Root.DirectoryEntries;
            Storage stg = null;
            foreach (var step in pathPart)
            {
                stg = FindStorage(dirs, step);
                if (stg == null)
                    return null;
                dirs = stg.DirectoryEntries;
            }
            return stg;
        }

        /// <summary>
        /// Matching ignores case and streams are skipped; the first storage with the name wins, and
        /// an empty name never matches.
        /// </summary>
        private static Storage FindStorage(DirectoryEntryList dirs, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var child in dirs)
            {
                if (child is Storage && name.Equals(child.Name, StringComparison.OrdinalIgnoreCase))
                    return child as Storage;
            }
            return null;
        }

        private static byte[] CloneStorage(DirectoryEntryList entries, IEnumerable<string> filter = null)
        {
            var newComp = new CompoundFile();
            // Every entry not in ExcludeStreams is copied into the new root, so the result holds
            // the storage's children directly under its root.
            foreach (var child in entries)
            {
                if (ExcludeStreams.Contains(child.Name, StringComparer.OrdinalIgnoreCase))
                    continue;
                if (filter != null && filter.Contains(child.Name, StringComparer.OrdinalIgnoreCase))
                {
                    newComp.Root.DirectoryEntries.Add(child);
                }
                else
                {
                    newComp.Root.DirectoryEntries.Add(child);
                }
            }

            // The new compound file is serialised to bytes through OleHelper.NormalizeStorage.
            return OleHelper.NormalizeStorage(newComp);
        }

        private static byte[] GetBytesFromStream(DirectoryEntryList entries, string streamName)
        {
            var entry = OleHelper.FindStream(entries, streamName);
            if (entry != null)
            {
                var stream = entry as Independentsoft.IO.StructuredStorage.Stream;
                // A missing entry, a non-stream entry or an empty buffer all give null, so callers
                // treat an empty stream as absent.
                if (stream != null && stream.Buffer != null && stream.Buffer.Any())
                    return stream.Buffer;
            }
            return null;
        }
    }

}
