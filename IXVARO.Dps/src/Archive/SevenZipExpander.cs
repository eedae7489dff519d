/*
 * Expands 7z archives into child documents and extracts single entries from them. ExpandAll walks
 * the archive's non-directory entries in index order and either records each one as an inventory
 * entry or extracts it and passes it on for sub-processing. ExpandSingle re-expands one entry
 * chosen by a one-based locator, and ExtractFile follows a navigator chain down through one entry
 * into the next expander. All three open the archive through OpenArchive, which tries no password
 * and then the known passwords, and they dispose the archive instance in a finally block. Entry
 * locators are one-based while the library's indexes are zero-based, so the code adds or subtracts
 * one when it converts between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VELMELIA.Logging;
using VELMELIA.GenUtils;
using IXVARO.Dps.ContainerProgress;
using IXVARO.FileIdentification;
using IXVARO.SevenZipUtils.SevenZipLib;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Archive
{
    public class SevenZipExpander : ArchiveExpanderBase
    {
        public override Expanders ExpanderType { get { return Expanders.SevenZipExpander; } }
        /// <summary>
        /// This category is reported when the outer catch in ExpandAll fires; the
        /// SevenZipLibException handler there reports FileCategory.SevenZip directly, not this
        /// property.
        /// </summary>
        protected virtual FileCategory FileCategory { get { return FileCategory.SevenZip; } }
        /// <summary>
        /// Problems opening or reading the archive are recorded on parentDoc.Exceptions and logged
        /// rather than thrown, so a caller always gets control back.
        /// </summary>
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            Log.Info("SevenZipExpander::ExpandAll - File: {0}", parentDoc.FullPath);
            try
            {
                using (var inputStream = parentDoc.WorkingFile.OpenRead(parentBuffer, 8096))
                {
                    SevenZipArchiveInstance archiveInstance = null;
                    try
                    {
                        archiveInstance = OpenArchive(inputStream);
                        // Holds the password that opened the archive header, which is null when
                        // none was needed, so that ExpandSingle can later pass it to OpenArchive
                        // and skip the password search.
                        parentDoc.Password = archiveInstance.PasswordUsed;
                        parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

                        // Directory entries are dropped, and sorting by Index makes CurrentOffset
                        // rise through the loop, which the StartAtOffset skip below relies on.
                        var fileList = (from e in archiveInstance.Archive.Entries
                                        where !e.IsDirectory
                                        select new SevenZipExtendedEntry
                                        {
                                            Entry = e
                                        }).OrderBy(p => p.Entry.Index).ToList();


                        // Only a top-level archive (Depth 0) gets a count-based progress object
                        // here; the increment after the loop is skipped when none is set.
                        if (parentDoc.Depth == 0)
                            parentDoc.ContainerProgress = new ContainerCountProgress(parentDoc.Size, fileList.Count);

                        // Entries are only listed when no listing sub-processes are requested and
                        // there is nothing to decrypt with: no entry is encrypted, or the password
                        // list is empty. Example: no sub-processes, encrypted entries and two
                        // known passwords gives false, and ShouldInventoryContainer then decides
                        // on size, MaxBuffer and entry count.
                        var shouldListContainer = ListingSubProcesses == SubProcessFlags.None
                                                  && (!archiveInstance.IsContentEncrypted || !GetPasswordList().Any());
                        var shouldInventoryContainer = !shouldListContainer
                                                        && ShouldInventoryContainer(parentDoc.Size, this.MaxBuffer, fileList.Count, this.MinContainerInventoryEntries);

                        //index offsets in 7Z begin with zero - so we ensure we start no lower than 1
                        if (StartAtOffset < 1)
                            StartAtOffset = 1;

                        // The upper bound logged is the last entry's zero-based Index plus one;
                        // entries with indexes 0 to 9 log as "#1 to #10".
                        if (fileList.Count == 0)
                            Log.Info($"No items in {parentDoc.FullPath}");
                        else
                            Log.Info("{0} items #{1} to #{2}",
                                        shouldListContainer || shouldInventoryContainer ? "Inventorying" : "Processing",
                                        StartAtOffset,
                                        fileList[fileList.Count - 1].Entry.Index + 1);

                        foreach (var extendedEntry in fileList)
                        {
                            DpsDocument doc = null;
                            // Breaking out still falls through to the progress increment after the
                            // loop.
                            if (Cancelled)
                            {
                                break;
                            }

                            // One-based offset: Index 4 becomes offset 5. Entries below
                            // StartAtOffset are skipped with a pulse, so a resumed run carries on
                            // from where it stopped.
                            CurrentOffset = extendedEntry.Entry.Index + 1;
                            if (CurrentOffset < StartAtOffset)
                            {
                                OnPulse(null);
                                continue;
                            }

                            try
                            {
                                // In list or inventory mode nothing is extracted; only a document
                                // record is made, and it is flagged ContainerInventory only in
                                // inventory mode. The continue still runs inside the try.
                                if (shouldListContainer || shouldInventoryContainer)
                                {
                                    Log.Debug("[ZIP-ENTRY  Inventory]  Index:{0}", CurrentOffset);
                                    doc = DpsDocFromExtendedEntry(parentDoc, extendedEntry, shouldInventoryContainer, false);
                                    continue;
                                }

                                Log.Debug("[ZIP-ENTRY  Start]  Index:{0}   Location:{1}", CurrentOffset, parentDoc.CompositeName);
                                // The boolean result is ignored because ExpandEntry records its
                                // own failures on the child document.
                                ExpandEntry(parentDoc, archiveInstance, extendedEntry, false, false, out doc);
                                Log.Debug("[ZIP-ENTRY  End]  Index:{0}   Location:{1}", CurrentOffset, parentDoc.CompositeName);
                            }
                            catch (Exception x)
                            {
                                // doc is still null when the failure happened before any record
                                // was made, so one is built to carry the exception.
                                if (doc == null)
                                    doc = DpsDocFromExtendedEntry(parentDoc, extendedEntry, false, false);
                                doc.Exceptions.Add(new ListingException(ExpanderType, "Error extracting file from parent", x));
                                Log.Error($@"Error extracting file! Parent:{parentDoc.FullPath}  Index:{CurrentOffset}  File:{doc.FileTitle}{Environment.NewLine}{x.ToLogMessage()}");
                            }
                        }

                        if (parentDoc.ContainerProgress != null)
                            ((ContainerCountProgress)parentDoc.ContainerProgress).NumDocsCompleted++;
                    }
                    catch (SevenZipLibException x)
                    {
                        // IncorrectPassword here means no candidate password opened the archive,
                        // so the parent is marked encrypted instead of getting an error.
                        if (x.OperationResult == OperationResult.IncorrectPassword)
                        {
                            parentDoc.IsEncrypted = true;
                            parentDoc.EncryptionNotes = EncryptedArchiveMessage;
                        }
                        else
                        {
                            parentDoc.Exceptions.Add(new ParseException(FileCategory.SevenZip, SubProcessFlags.Expand, ArchiveOpenFailureMessage, x));
                            Log.Error($@"{ArchiveOpenFailureMessage}{Environment.NewLine}{x.ToLogMessage()}");
                        }
                    }
                    finally
                    {
                        archiveInstance?.Dispose();
                    }

                }
            }
            catch (Exception x)
            {
                // Catches failures outside the library handler, such as opening the working file
                // itself.
                parentDoc.Exceptions.Add(new ParseException(FileCategory, SubProcessFlags.Expand, ArchiveOpenFailureMessage, x));
                Log.Error($@"Failed to open 7z file [{parentDoc.FullPath}]{Environment.NewLine}{x.ToLogMessage()}");
            }
            Log.Debug("SevenZipExpander::ExpandAll END");
        }

        /// <summary>
        /// Walks one step of the navigator chain: extracts the entry named by the current point,
        /// then either writes the final output or hands the result to the next point's expander.
        /// </summary>
        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled)
                return;

            // The locator is one-based, so locator "1" selects library index 0.
            var entryIndex = Convert.ToUInt32(navigator.CurrentPoint.Locator) - 1;

            using (var inputStream = parentFileName.OpenRead(parentBuffer, 8096))
            {
                SevenZipArchiveInstance archiveInstance = null;
                try
                {
                    // With no password on the point, OpenArchive tries no password and then each
                    // known password.
                    archiveInstance = OpenArchive(inputStream, navigator.CurrentPoint.Password);

                    var entry = archiveInstance.Archive.Entries[(int)entryIndex];
                    navigator.CurrentPoint.LastMod = GetLastModForEntry(entry.LastWriteTime);
                    navigator.CurrentPoint.DateSource = DocDateSource.ArchiveEntry;

                    var outputStream = GetOutputStreamForExtract(navigator, entry);
                    var extracted = archiveInstance.Archive.ExtractToStream((uint)entry.Index, outputStream, navigator.CurrentPoint.Password);

                    //if failed - try passwords in order
                    if (extracted != OperationResult.Success
                        && string.IsNullOrEmpty(navigator.CurrentPoint.Password)
                        && GetPasswordList().Any())
                    {
                        foreach (var p in DecryptionProvider.Passwords)
                        {
                            // Every attempt writes into the same output stream, emptied first.
                            outputStream.SetLength(0);
                            extracted = archiveInstance.Archive.ExtractToStream((uint)entry.Index, outputStream, p);
                            if (extracted == OperationResult.Success)
                                break;
                        }
                    }

                    // When this is the last point, the output stream is the navigator's output
                    // file and only needs closing.
                    if (extracted == OperationResult.Success)
                    {
                        //if that was the last node in the chain
                        if (navigator.IsEndPoint)
                        {
                            outputStream.Dispose();
                            return;
                        }

                        // The navigator is advanced before the next expander is created, so
                        // CurrentPoint now refers to the next point.
                        navigator.CurrentPointIndex++;

                        var provider = CreateSubExpander(navigator.CurrentPoint.Provider, false);
                        if (outputStream is FileStream)
                        {
                            // The temp file path is stored on the next point, and the stream is
                            // closed before the next expander opens the file by name.
                            navigator.CurrentPoint.TempFile = (outputStream as FileStream).Name;
                            outputStream.Dispose();
                            provider.ExtractFile(navigator.CurrentPoint.TempFile, null, navigator);

                        }
                        else
                        {
                            // For in-memory output, the bytes are passed as a buffer, labelled
                            // with the composite name of the point just extracted.
                            var buffer = BufferStream(outputStream);
                            outputStream.Dispose();
                            provider.ExtractFile(navigator.PreviousPoint.CompositeName, buffer, navigator);
                        }

                        GCHelper.DisposeIfDisposable(provider);
                        return;
                    }

                    // On failure the partial output file is deleted and a SevenZipLibException
                    // carrying the last result code is thrown; the message mentions passwords only
                    // when the archive shows encryption.
                    if (archiveInstance.IsMetadataEncrypted || archiveInstance.IsContentEncrypted)
                    {
                        var msg = $"7Z extraction failure {parentFileName} @ index {entry.Index} - File is encrypted/incorrect password specified";
                        Log.Error(msg);
                        DeleteOutputFile(outputStream);
                        throw new SevenZipLibException(msg, extracted);
                    }

                    var error = $"7Z extraction failure {parentFileName} @ index {entry.Index}";
                    Log.Error(error);
                    DeleteOutputFile(outputStream);

                    throw new SevenZipLibException(error, extracted);
                }
                finally
                {
                    archiveInstance?.Dispose();
                }
            }
        }

        /// <summary>
        /// Re-expands a single entry, such as when a document is analysed again. It reopens the
        /// archive with the password recorded during ExpandAll, marks the result as reanalysed and
        /// passes the resume offset down to sub-processing.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            using (var inputStream = parentDoc.WorkingFile.OpenRead(parentBuffer, 8096))
            {
                SevenZipArchiveInstance archiveInstance = null;
                SevenZipExtendedEntry extendedEntry = null;
                DpsDocument doc = null;

                CurrentOffset = Convert.ToInt32(targetUri.Locator);
                try
                {
                    archiveInstance = OpenArchive(inputStream, parentDoc.Password);

                    // Locator 3 reads Entries[2]; an out-of-range locator throws and is caught
                    // below.
                    var entry = archiveInstance.Archive.Entries[CurrentOffset - 1];
                    extendedEntry = new SevenZipExtendedEntry
                    {
                        Entry = entry
                    };
                    ExpandEntry(parentDoc, archiveInstance, extendedEntry, false, true, out doc, targetUri.ResumeAtOffset);
                }
                catch (Exception x)
                {
                    // The error goes on the child record when the entry was found, and on the
                    // parent otherwise.
                    if (doc == null && extendedEntry != null)
                        doc = DpsDocFromExtendedEntry(parentDoc, extendedEntry, false, true);
                    (doc ?? parentDoc).Exceptions.Add(new ListingException(ExpanderType, "Error extracting file from parent", x));
                    Log.Error($@"Error extracting file! Parent:{parentDoc.FullPath}  Offset:{CurrentOffset}  File:{doc?.FileTitle}{Environment.NewLine}{x.ToLogMessage()}");
                }
                finally
                {
                    archiveInstance?.Dispose();
                }

                // Progress here is size-based. Solid entries add zero, matching the compressed
                // size recorded for them, and the size is added whenever the entry was resolved,
                // even if expanding it failed.
                if (parentDoc.ContainerProgress != null && extendedEntry != null)
                    ((ContainerSizeProgress)parentDoc.ContainerProgress).TotalSizeCompleted += (long)(extendedEntry.Entry.IsSolid ? 0UL : extendedEntry.Entry.PackedSize);

                return doc;
            }
        }

        /// <summary>
        /// Extracts one entry into a stream, builds its document record and then runs
        /// sub-processing on it. It returns true only when sub-processing finished, and doc is
        /// assigned on every normal return.
        /// </summary>
        private bool ExpandEntry(DpsDocument parentDoc, SevenZipArchiveInstance archiveInstance, SevenZipExtendedEntry extendedEntry, bool shouldInventoryContainer, bool isReanalyzedDoc, out DpsDocument doc, int resumeAtOffset = 0)
        {
            var success = false;
            byte[] entryBuffer;
            using (var outputStream = GetOutputStreamForExpand(extendedEntry))
            {
                // For encrypted entries, the password that opened the archive is tried first and
                // then the rest of the list with that password removed. Example: opened with "b"
                // and list ["a","B","c"] gives the order "b","a","c", because the match ignores
                // case and drops "B".
                if (extendedEntry.IsEncrypted)
                {
                    var passwords = GetPasswordList();
                    if (!string.IsNullOrEmpty(archiveInstance.PasswordUsed))
                    {
                        passwords = new List<string> { archiveInstance.PasswordUsed };
                        ((List<string>)passwords).AddRange(GetPasswordList().Where(p => !p.Equals(archiveInstance.PasswordUsed, StringComparison.InvariantCultureIgnoreCase)));
                    }

                    // Starting from IncorrectPassword means an empty password list leaves the
                    // entry reported as encrypted.
                    var extracted = OperationResult.IncorrectPassword;
                    foreach (var p in passwords)
                    {
                        // Truncates the stream so bytes from a failed attempt do not remain in
                        // front of the next one.
                        outputStream.SetLength(0);
                        extracted = archiveInstance.Archive.ExtractToStream((uint)extendedEntry.Entry.Index, outputStream, p);
                        if (extracted == OperationResult.Success)
                        {
                            extendedEntry.IsDecrypted = true;
                            // The working password is kept on the entry so the child record stores
                            // it as its entryPassword.
                            extendedEntry.Password = p;
                            break;
                        }
                    }

                    if (extracted != OperationResult.Success)
                    {
                        doc = DpsDocFromExtendedEntry(parentDoc, extendedEntry, shouldInventoryContainer, isReanalyzedDoc);
                        doc.IsEncrypted = true;
                        doc.EncryptionNotes = EncryptedEntryMessage;
                        return false;
                    }
                }
                else
                {
                    var extracted = archiveInstance.Archive.ExtractToStream((uint)extendedEntry.Entry.Index, outputStream, null);
                    if (extracted != OperationResult.Success)
                    {
                        doc = DpsDocFromExtendedEntry(parentDoc, extendedEntry, shouldInventoryContainer, isReanalyzedDoc);
                        var errMsg = $@"Archive entry extraction failure [Container:{parentDoc.FileTitle} Index:{extendedEntry.Entry.Index}  File:{extendedEntry.Entry.FileName}  Result Code:{extracted}]";
                        doc.Exceptions.Add(new ListingException(ExpanderType, errMsg));
                        Log.Error(errMsg);
                        return false;
                    }
                }

                // The record is built only after a successful extraction. A temp file name is set
                // for a FileStream, and a byte buffer is taken for a MemoryStream.
                doc = DpsDocFromExtendedEntry(parentDoc, extendedEntry, shouldInventoryContainer, isReanalyzedDoc);
                doc.TempFile = (outputStream as System.IO.FileStream)?.Name;
                // BufferStream disposes the stream through its reader; the using block's second
                // dispose is allowed for streams.
                entryBuffer = outputStream is System.IO.MemoryStream ? BufferStream(outputStream) : null;
            }
            try
            {
                // The stream is already closed here, so a temp file is complete on disk before
                // sub-processing reads it.
                SubProcessArchiveEntry(doc, entryBuffer, resumeAtOffset);
                success = true;
            }
            catch (Exception x)
            {
                var errMsg = $@"Error expanding document. Parent:{parentDoc.FileTitle}  Offset:{CurrentOffset}  File:{doc.FileTitle}";
                doc.Exceptions.Add(new ListingException(ExpanderType, errMsg, x));
                Log.Error($"{errMsg}{Environment.NewLine}{x}");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Closes and deletes a temp output file and swallows every error. Memory streams and null
        /// are left alone. If reading the name fails, File.Delete gets null and its exception is
        /// swallowed as well.
        /// </summary>
        private void DeleteOutputFile(Stream outputStream)
        {
            try
            {

                if (outputStream == null)
                    return;

                if (outputStream is FileStream)
                {
                    string fileName = null;
                    try
                    {
                        fileName = ((FileStream)outputStream).Name;
                        outputStream.Dispose();
                    }
                    catch (Exception)
                    {
                        //ignored
                    }

                    File.Delete(fileName);

                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Rewinds and reads the whole stream into an array. The length is cast to int, and
        /// disposing the reader also closes the stream.
        /// </summary>
        private byte[] BufferStream(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (var br = new BinaryReader(stream))
                return br.ReadBytes((int)stream.Length);
        }

        /// <summary>
        /// Builds a child record from entry metadata: the name is split into title and embed path,
        /// the offset is Index plus one, and the compressed size is zero for solid entries. It then
        /// reports the record through DocumentExpanded, so every record made here is announced
        /// once.
        /// </summary>
        private DpsDocument DpsDocFromExtendedEntry(DpsDocument parentDoc, SevenZipExtendedEntry extendedEntry, bool shouldInventoryContainer, bool isReanalyzedDoc)
        {

            var lastMod = GetLastModForEntry(extendedEntry.Entry.LastWriteTime);

            var doc = parentDoc.NewArchiveEntry(
                fileTitle: extendedEntry.Entry.FileName.GetFileNameSafe(),
                embedPath: extendedEntry.Entry.FileName.GetDirectoryNameSafe(),
                embedOffset: extendedEntry.Entry.Index + 1,
                compressedSize: (long)(extendedEntry.Entry.IsSolid ? 0UL : extendedEntry.Entry.PackedSize),
                size: (long)extendedEntry.Entry.Size,
                comment: extendedEntry.Entry.Comment,
                lastMod: lastMod,
                entryPassword: extendedEntry.Password);

            if (shouldInventoryContainer)
                doc.AppliedProcesses |= SubProcessFlags.ContainerInventory;

            doc.IsReanalyzedDoc = isReanalyzedDoc;
            DocumentExpanded(doc);

            return doc;
        }

        /// <summary>
        /// Large entries, as judged by ExtractionRequired, go to a file in a fresh unique temp
        /// folder, and the rest go to memory. CreateNew makes creation fail rather than overwrite
        /// an existing file.
        /// </summary>
        private Stream GetOutputStreamForExpand(SevenZipExtendedEntry extendedEntry)
        {
            Stream outputStream;
            if (ExtractionRequired((long)extendedEntry.Entry.Size))
                outputStream = new FileStream(Path.Combine(GenerateUniqueTemp(), GenerateUniqueFileName(extendedEntry.Entry.FileName)), FileMode.CreateNew);
            else
                outputStream = new MemoryStream();
            return outputStream;
        }

        /// <summary>
        /// Chooses where ExtractFile writes. The final point writes to the navigator's output file,
        /// overwriting it. Large entries, and next expanders without buffered input, get a temp
        /// file in TempDirectory. Everything else is kept in memory.
        /// </summary>
        private Stream GetOutputStreamForExtract(UriNavigator navigator, SevenZipEntry entry)
        {
            if (navigator.IsEndPoint)
                return new FileStream(navigator.OutputFile, FileMode.Create);

            if (ExtractionRequired((long)entry.Size))
                return new FileStream(Path.Combine(TempDirectory, GenerateUniqueFileName(entry.FileName)), FileMode.Create);

            var provider = CreateSubExpander(navigator.NextPoint.Provider, false);
            if (!provider.SupportsBufferedInput)
            {
                return new FileStream(Path.Combine(TempDirectory, GenerateUniqueFileName(entry.FileName)), FileMode.Create);
            }

            GCHelper.DisposeIfDisposable(provider);
            return new MemoryStream();
        }



        /// <summary>
        /// Builds the candidates: a known password alone, or otherwise null followed by the
        /// password list. Each attempt rewinds the shared input stream. Only IncorrectPassword
        /// moves on to the next candidate; any other library error propagates. Because at least one
        /// attempt always runs, the exception thrown at the end is the last one the library raised.
        /// </summary>
        private SevenZipArchiveInstance OpenArchive(Stream inputStream, string knownPassword = null)
        {
            List<string> passwords;
            if (string.IsNullOrEmpty(knownPassword))
            {
                passwords = new List<string> { null };
                passwords.AddRange(GetPasswordList());
            }
            else
            {
                passwords = new List<string> { knownPassword };
            }

            SevenZipLibException ex = new SevenZipLibException("Unable to open archive", OperationResult.IncorrectPassword);
            var archive = new SevenZipArchive();
            foreach (var pword in passwords)
            {
                inputStream.Position = 0;
                try
                {
                    if (string.IsNullOrEmpty(pword))
                        archive.Open(inputStream, "");
                    else
                        archive.Open(inputStream, pword);

                    // The metadata flags are true only when a non-empty password opened the
                    // archive. Opening with no password gives both flags false and PasswordUsed
                    // null.
                    return new SevenZipArchiveInstance
                    {
                        Archive = archive,
                        IsMetadataEncrypted = !string.IsNullOrEmpty(pword),
                        IsMetadataDecrypted = !string.IsNullOrEmpty(pword),
                        PasswordUsed = pword
                    };
                }
                catch (SevenZipLibException x)
                {
                    if (x.OperationResult == OperationResult.IncorrectPassword)
                    {
                        ex = x;
                        continue;
                    }
                    throw;
                }
            }

            throw ex;
        }
    }

    /// <summary>
    /// Pairs a library entry with the password state found while extracting it; IsEncrypted is read
    /// straight from the entry.
    /// </summary>
    internal class SevenZipExtendedEntry
    {
        public SevenZipEntry Entry { get; set; }
        public bool IsEncrypted => Entry.Encrypted;
        public string Password { get; set; }
        public bool IsDecrypted { get; set; }

        public byte[] EntryBuffer { get; set; }
        public DpsProcessExceptionBase Exception { get; set; }
        public string TempFileName { get; set; }
    }

    /// <summary>
    /// Owns an opened archive together with how it was opened; disposing it disposes the archive.
    /// IsContentEncrypted scans all entries on each read.
    /// </summary>
    internal class SevenZipArchiveInstance : IDisposable
    {

        public SevenZipArchive Archive { get; set; }
        public bool IsMetadataEncrypted { get; set; }
        public bool IsMetadataDecrypted { get; set; }
        public bool IsContentEncrypted => Archive.Entries.Any(p => p.Encrypted);
        public bool IsContentDecrypted { get; set; }
        public string PasswordUsed { get; set; }

        public void Dispose()
        {
            Archive?.Dispose();
        }
    }
}
