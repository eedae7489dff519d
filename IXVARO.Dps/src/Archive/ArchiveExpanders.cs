/*
 * Expands tar archives, optionally wrapped in gzip, bzip2 or Unix compress, and single-member Unix
 * compress files into child documents, or walks a navigator path to extract one nested entry to an
 * output file. Compressed input is first decompressed fully into memory, then read with
 * SharpZipLib's tar stream or handled by Chilkat's decompressors. Tar entries are addressed by a
 * one-based locator that counts every tar entry, directories included. For each entry that gets a
 * document, its contents go either to a unique temp file or into a byte buffer, depending on
 * ExtractionRequired, before being passed to SubProcessArchiveEntry. Per-entry failures are
 * recorded on that entry's document, and whole-archive failures on the parent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Chilkat;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using ICSharpCode.SharpZipLib.Tar;
using IXVARO.Dps.ContainerProgress;
using IXVARO.FileIdentification;
using FileExtensions = VELMELIA.GenUtils.Windows.FileExtensions;

namespace IXVARO.Dps.Archive
{
    /// <summary>
    /// Reads a tar stream, optionally decompressed first according to CompressionType, and lists,
    /// expands or extracts its entries.
    /// </summary>
    public class TarExpander : ArchiveExpanderBase
    {
        /// <summary>
        /// Holds the value behind CompressionType; it is set only through the property so that
        /// _lister stays in step with it.
        /// </summary>
        private TarCompressionTypes _compType;
        /// <summary>
        /// Expander kind reported through ExpanderType and stamped on listing exceptions; the
        /// CompressionType setter changes it.
        /// </summary>
        private Expanders _lister = Expanders.TarExpander;

        public override Expanders ExpanderType => _lister;

        public enum TarCompressionTypes
        {
            None,
            Gz,
            Z,
            Bz2
        } ;

        private static byte[] BytesFromTarStream(TarInputStream ts)
        {
            // Buffers the current entry's whole contents in memory, then copies them into an array
            // sized to the stream length.
            using (var ms = new MemoryStream())
            {
                ts.CopyEntryContents(ms);

                // The copy leaves the position at the end, so it is rewound before reading the
                // bytes back out.
                ms.Position = 0;
                var result = new byte[ms.Length];
                ms.Read(result, 0, result.Length);
                return result;
            }
        }

        private static void FlushTarEntry(TarInputStream tarStream, string file)
        {
            // File.Create overwrites any existing file at that path with the current entry's
            // contents.
            using (var stream = File.Create(file))
            {
                tarStream.CopyEntryContents(stream);
                stream.Flush();
            }
        }

        /// <summary>
        /// Only used for progress percentage during listing
        /// </summary>
        private static long GetTotalFileSize(TarInputStream tarStream)
        {
            // Sums the sizes of non-directory entries only, so the total matches what
            // ExpandTarStream later adds to TotalSizeCompleted.
            long size = 0;
            try
            {
                TarEntry currentEntry;

                while ((currentEntry = tarStream.GetNextEntry()) != null)
                {
                    if (!currentEntry.IsDirectory)
                        size += currentEntry.Size;
                }
            }
            finally
            {
                // The stream is closed even on failure, so it cannot be reused; ExpandAll opens a
                // separate stream for the actual expansion.
                tarStream.Close();
            }

            return size;
        }

        private static TarEntry SelectTarEntry(TarInputStream tarStream, int index)
        {
            // Stays null if index is negative, and the result is null when the archive runs out of
            // entries first.
            TarEntry currentEntry = null;
            tarStream.Reset();
            // Reads index + 1 entries and returns the last one read; index 2 reads three entries
            // and returns the third, counting directory entries too.
            for (int i = 0; i <= index; i++)
            {
                currentEntry = tarStream.GetNextEntry();
            }
            return currentEntry;
        }

        public TarExpander(TarCompressionTypes compression)
        {
            // Goes through the property setter so the matching expander kind is chosen as well.
            this.CompressionType = compression;
            // Each decompressor is built and disposed at once, so an exception from any of the
            // builders is thrown from this constructor.
            using(Gzip g = BuildGzip()) {}
            using (Bz2 b = BuildBzip()) {}
            using (UnixCompress z = BuildZ()) { }
        }

        public TarCompressionTypes CompressionType
        {
            get => this._compType;
            set
            {
                this._compType = value;
                // Picks the expander kind for the wrapping format: Gz gives TarGzExpander, Bz2
                // gives Bz2Expander, Z gives ZExpander, and None or any other value gives
                // TarExpander.
                switch (this._compType)
                {
                    case TarCompressionTypes.Gz:
                        this._lister = Expanders.TarGzExpander;
                        break;
                    case TarCompressionTypes.Bz2:
                        this._lister = Expanders.Bz2Expander;
                        break;
                    case TarCompressionTypes.Z:
                        this._lister = Expanders.ZExpander;
                        break;
                    default:
                        this._lister = Expanders.TarExpander;
                        break;
                }
            }
        }

        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            Log.Debug("TarExpander::ExpandAll - File:{0}", parent.FullPath);
            try
            {
                // The total entry size is gathered only for top-level containers, which means the
                // archive is opened and decompressed a second time just for this pass.
                if (parent.Depth == 0)
                {
                    using (var sizeStream = OpenTarStream(parent.WorkingFile, parentBuffer))
                    {
                        try
                        {
                            // Any failure while counting is ignored, and the container progress
                            // then stays unset.
                            parent.ContainerProgress = new ContainerSizeProgress(parent.Size, GetTotalFileSize(sizeStream));
                        }
                        catch
                        {
                        }
                    }
                }

                using (var tarStream = OpenTarStream(parent.WorkingFile, parentBuffer))
                {
                    try
                    {
                        // Cancellation is checked before the Expand flag is set, so a cancelled
                        // parent is not marked as expanded.
                        if (Cancelled) return;
                        parent.AppliedProcesses |= SubProcessFlags.Expand;
                        ExpandTarStream(parent, tarStream);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error opening Tar file - " + ex);
                        // Errors raised while walking the entries are recorded as listing errors
                        // for this expander kind.
                        parent.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when opening or decompressing the archive fails, and recorded as a tar
                // parse failure.
                parent.Exceptions.Add(new ParseException(FileCategory.Tar, SubProcessFlags.Expand, ArchiveOpenFailureMessage, ex));
            }

            Log.Debug("TarExpander::ExpandAll END");
        }

        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            Log.Debug("TarExpander::ExpandSingle - File:{0}, Locator:{1}", parentDoc.FullPath, targetUri.Locator);
            using (var tarStream = OpenTarStream(parentDoc.WorkingFile, parentBuffer))
            {
                // The locator is one-based and the entry selector is zero-based, so locator "3"
                // selects the third entry.
                return ExpandTarStreamSingle(parentDoc, tarStream, Convert.ToInt32(targetUri.Locator) - 1);
            }
        }

        public override void ExtractFile(string filename, byte[] buffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            // A supplied buffer takes priority, and filename is then not used for reading.
            if (buffer != null)
            {
                using (var stream = PreProcessInputBytes(buffer))
                {
                    ExtractFile(new TarInputStream(stream), navigator);
                }
            }
            else
            {
                using (var stream = PreProcessInputFile(filename))
                {
                    ExtractFile(new TarInputStream(stream), navigator);
                }
            }
        }

        private DpsDocument DpsDocFromTarEntry(DpsDocument parent, TarEntry tarEntry)
        {
            var sb = new StringBuilder();
            // Ownership details are appended only when present, meaning ids above zero and names
            // that are not blank. They are joined without separators into one text value for the
            // document.
            if (tarEntry.GroupId > 0)
                sb.Append("Group Id: " + tarEntry.GroupId);
            if (!string.IsNullOrWhiteSpace(tarEntry.GroupName))
                sb.Append("Group Name: " + tarEntry.GroupName);
            if (tarEntry.UserId > 0)
                sb.Append("User Id: " + tarEntry.UserId);
            if (!string.IsNullOrWhiteSpace(tarEntry.UserName))
                sb.Append("User Name: " + tarEntry.UserName);

            // Tar modification times are marked as UTC before being turned into the entry's
            // last-modified date.
            var lastMod = GetLastModForEntry(DateTime.SpecifyKind(tarEntry.ModTime, DateTimeKind.Utc));
            // The entry path is split into file name and folder, with forward slashes in the
            // folder turned into backslashes; the document's offset is the current one-based entry
            // position.
            var doc = parent.NewArchiveEntry(tarEntry.Name.GetFileNameSafe(), tarEntry.Name.GetDirectoryNameSafe().Replace("/", "\\"),
                CurrentOffset, 0, tarEntry.Size, sb.ToString(), lastMod);

            return doc;
        }

        private void ExpandTarStream(DpsDocument parent, TarInputStream tarStream)
        {
            try
            {
                if (Cancelled) return;
                tarStream.Reset();
                // Counting restarts at zero, and each entry read raises it by one, so the first
                // entry gets offset 1.
                CurrentOffset = 0;
                // Values below 1 are raised to 1, so nothing is skipped unless a later start was
                // requested.
                if (StartAtOffset < 1)
                    StartAtOffset = 1;

                Log.Info("Processing Tar file starting at offset {0}", StartAtOffset);

                TarEntry entry;
                while ((entry = tarStream.GetNextEntry()) != null)
                {
                    if (Cancelled) return;

                    // Entries before StartAtOffset are counted but not processed; with
                    // StartAtOffset 5, entries 1 to 4 only pulse and entry 5 is the first handled.
                    if (++CurrentOffset < StartAtOffset)
                    {
                        OnPulse();
                        continue;
                    }

                    // Directories use up an offset but get no document, keeping offsets in step
                    // with SelectTarEntry's count.
                    if (entry.IsDirectory) continue;

                    Log.Debug("[TAR-ENTRY  Start]  Index:{0}   Location:{1}", CurrentOffset, parent.CompositeName);

                    var doc = DpsDocFromTarEntry(parent, entry);
                    DocumentExpanded(doc);
                    // With no sub-processes requested, the entry is only listed and its contents
                    // are not read.
                    if (ListingSubProcesses == SubProcessFlags.None) continue;

                    byte[] buffer = null;
                    try
                    {
                        // Large entries are written to a new unique temp folder; the others are
                        // read fully into memory.
                        if (ExtractionRequired(doc))
                        {
                            ExtractTarEntry(doc, tarStream, GenerateUniqueTemp());
                        }
                        else
                        {
                            buffer = BytesFromTarStream(tarStream);
                            if (buffer == null)
                                throw new BufferAccessException(NullBufferMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        doc.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
                        // A failed read is recorded on that entry's document, the loop goes on
                        // with the next entry, and this entry's size is not added to progress.
                        continue;
                    }

                    SubProcessArchiveEntry(doc, buffer);

                    Log.Debug("[TAR-ENTRY  End]  Index:{0}   Location:{1}", CurrentOffset, parent.CompositeName);

                    // Progress exists only when ExpandAll set it for a top-level container, and it
                    // must then be a ContainerSizeProgress for this cast.
                    if (parent.ContainerProgress != null)
                        ((ContainerSizeProgress)parent.ContainerProgress).TotalSizeCompleted += doc.Size;
                }
            }
            finally
            {
                tarStream.Close();
            }
        }

        private DpsDocument ExpandTarStreamSingle(DpsDocument parent, TarInputStream tarStream, int index)
        {
            // The zero-based index is stored as a one-based current offset before the document is
            // built, and the document records that value.
            CurrentOffset = index + 1;
            tarStream.Reset();

            // No null check follows, so a locator past the last entry makes DpsDocFromTarEntry
            // fail when it reads the missing entry.
            var entry = SelectTarEntry(tarStream, index);

            var doc = DpsDocFromTarEntry(parent, entry);
            DocumentExpanded(doc);
            if (ListingSubProcesses == SubProcessFlags.None)
                return doc;

            byte[] buffer = null;
            try
            {
                if (ExtractionRequired(doc))
                {
                    ExtractTarEntry(doc, tarStream, GenerateUniqueTemp());
                }
                else
                {
                    buffer = BytesFromTarStream(tarStream);
                    if (buffer == null)
                        throw new BufferAccessException(NullBufferMessage);
                }
            }
            catch (Exception ex)
            {
                doc.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
                // Failures while reading contents are recorded on the returned document rather
                // than thrown.
                return doc;
            }

            SubProcessArchiveEntry(doc, buffer);

            return doc;
        }

        private void ExtractFile(TarInputStream tarStream, UriNavigator navigator)
        {
            // Moves to the entry named by the navigator's current point, whose locator is
            // one-based like the one used by ExpandSingle.
            var entry = SelectTarEntry(tarStream, Convert.ToInt32 (navigator.CurrentPoint.Locator) - 1);

            // At the final point of the path, the entry itself is written to the requested output
            // file, along with its archive date.
            if (navigator.IsEndPoint)
            {
                navigator.CurrentPoint.LastMod = GetLastModForEntry(DateTime.SpecifyKind(entry.ModTime, DateTimeKind.Utc));
                navigator.CurrentPoint.DateSource = DocDateSource.ArchiveEntry;
                FlushTarEntry(tarStream, navigator.OutputFile);
                return;
            }

            // Otherwise the entry is itself a container; the navigator steps forward, so
            // PreviousPoint now refers to this tar entry.
            navigator.CurrentPointIndex++;
            var expander = CreateSubExpander(navigator.CurrentPoint.Provider);
            // The entry is handed over in memory only when it is small enough and the next
            // expander accepts buffers; otherwise it is written to a temp file first.
            if (!ExtractionRequired(entry.Size) && expander.SupportsBufferedInput)
            {
                expander.ExtractFile(navigator.PreviousPoint.CompositeName, BytesFromTarStream(tarStream), navigator);
            }
            else
            {
                var currFile = Path.Combine(TempDirectory,
                    GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                FlushTarEntry(tarStream, currFile);
                // The temp file path is recorded on the navigator point.
                navigator.CurrentPoint.TempFile = currFile;
                expander.ExtractFile(currFile, null, navigator);
            }

            // The sub-expander is released after its extraction finishes, and it is not released
            // if that extraction throws.
            expander.DisposeIfDisposable();
        }

        private void ExtractTarEntry(DpsDocument doc, TarInputStream tarStream, string outputDirectory)
        {
            try
            {
                // TempFile is set to a unique name in the given folder before the entry is written
                // out.
                doc.TempFile = Path.Combine(outputDirectory, GenerateUniqueFileName(doc.FileTitle));
                FlushTarEntry(tarStream, doc.WorkingFile);
                // A missing file after the write is treated as a failed extraction.
                if (!File.Exists(doc.WorkingFile)) throw new FileNotFoundException(FileNotFoundMessage);
            }
            catch (Exception ex)
            {
                // Every failure is wrapped as an ExtractionException, which the expand loops catch
                // and record on the document.
                throw new ExtractionException(ex.Message, ex);
            }
        }

        private TarInputStream OpenTarStream(string filename, byte[] buffer = null)
        {
            // Without a buffer the archive is read from the file on disk.
            if (buffer == null)
                return new TarInputStream(PreProcessInputFile(filename));

            return new TarInputStream(PreProcessInputBytes(buffer));
        }

        private Stream PreProcessInputBytes(byte[] input)
        {
            Stream result;
            // Compressed variants are fully decompressed into a memory stream, and the
            // decompressor is disposed before the stream is returned.
            switch (CompressionType)
            {
                case TarCompressionTypes.Bz2:
                    using (Bz2 b = BuildBzip())
                    {
                        result = new MemoryStream(b.UncompressMemory(input));
                    }
                    break;
                case TarCompressionTypes.Gz:
                    using (Gzip g = BuildGzip())
                    {
                        result = new MemoryStream(g.UncompressMemory(input));
                    }
                    break;
                case TarCompressionTypes.Z:
                    using (UnixCompress z = BuildZ())
                    {
                        result = new MemoryStream(z.UncompressMemory(input));
                    }
                    break;
                default:
                    // Plain tar bytes are wrapped in a memory stream as they are, with no
                    // decompression.
                    return new MemoryStream(input);
            }
            return result;
        }

        private Stream PreProcessInputFile(string inputFile)
        {
            Stream result;
            switch (CompressionType)
            {
                case TarCompressionTypes.Bz2:
                    using (Bz2 b = BuildBzip())
                    {
                        result = new MemoryStream(b.UncompressFileToMem(inputFile));
                    }
                    break;
                case TarCompressionTypes.Gz:
                    using (Gzip g = BuildGzip())
                    {
                        result = new MemoryStream(g.UncompressFileToMem(inputFile));
                    }
                    break;
                case TarCompressionTypes.Z:
                    using (UnixCompress z = BuildZ())
                    {
                        result = new MemoryStream(z.UncompressFileToMem(inputFile));
                    }
                    break;
                default:
                    // Plain tar files are opened for reading directly instead of being loaded into
                    // memory.
                    return FileExtensions.OpenRead(inputFile, null, 8096);
            }
            return result;
        }
    }

    #region Z Expander
    /// <summary>
    /// Treats a Unix compress file as a container holding exactly one member, the decompressed
    /// data.
    /// </summary>
    public class ZExpander : ArchiveExpanderBase
    {
        public override Expanders ExpanderType => Expanders.ZExpander;

        public ZExpander()
        {
            // The decompressor is built and disposed at once, so an exception from BuildZ is
            // thrown from this constructor.
            using (UnixCompress z = BuildZ())
            {
            }
        }

        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            try
            {
                if (Cancelled) return;
                using (UnixCompress z = BuildZ())
                {
                    this.ExpandZ(z, parent, parentBuffer);
                }
            }
            catch (Exception ex)
            {
                // Any failure in listing or decompressing is recorded on the parent and logged, so
                // nothing is thrown to the caller.
                parent.Exceptions.Add(new ListingException(Expanders.ZExpander, ex.Message, ex));
                Log.Error($"Error in ExpandAll Parent:{parent.FullPath}  Offset:{CurrentOffset}" + System.Environment.NewLine + ex.ToLogMessage());
            }
        }

        /// <summary>
        /// The target locator is used only in the error log, since the single member is always the
        /// one returned.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            DpsDocument doc = null;
            try
            {
                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
                using (UnixCompress z = BuildZ())
                {
                    doc = this.ExpandZ(z, parentDoc, parentBuffer);
                }
            }
            catch (Exception ex)
            {
                parentDoc.Exceptions.Add(new ListingException(Expanders.ZExpander, ex.Message, ex));
                Log.Error("Error in ExpandSingle Parent:" + parentDoc.FullPath + "  uri:" + targetUri.CompositeName +
                          System.Environment.NewLine + ex.ToLogMessage());
            }

            // Null is returned when expansion failed or was cancelled.
            return doc;
        }

        public override void ExtractFile(string filename, byte[] buffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            using (UnixCompress z = BuildZ())
            {
                if (navigator.IsEndPoint)
                {
                    // At the final point, the data is decompressed straight to the output file,
                    // and Chilkat's last error is reported if that fails.
                    if (buffer != null)
                    {
                        if (!z.UncompressMemToFile(buffer, navigator.OutputFile))
                            throw new ExtractionException(ChilkatErrorToString(z.LastErrorXml));
                    }
                    else if (!z.UncompressFile(filename, navigator.OutputFile))
                        throw new ExtractionException(ChilkatErrorToString(z.LastErrorXml));
                    return;
                }
                 
                navigator.CurrentPointIndex++;
                var expander = CreateSubExpander(navigator.CurrentPoint.Provider);

                // The choice between memory and a temp file uses the compressed archive size,
                // since the decompressed size is not known yet.
                if (!ExtractionRequired(0, GetArchiveSize(filename, buffer)) && expander.SupportsBufferedInput)
                {
                    if (buffer != null)
                        expander.ExtractFile(navigator.PreviousPoint.CompositeName, z.UncompressMemory(buffer), navigator);
                    else
                        expander.ExtractFile(navigator.PreviousPoint.CompositeName, z.UncompressFileToMem(filename), navigator);
                }
                else
                {
                    // The decompressed member is written to a uniquely named temp file, which the
                    // next expander reads by path.
                    var currFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                    if (buffer != null)
                        z.UncompressMemToFile(buffer, currFile);
                    else
                        z.UncompressFile(filename, currFile);
                    navigator.CurrentPoint.TempFile = currFile;
                    expander.ExtractFile(currFile, null, navigator);
                }

                expander.DisposeIfDisposable();
            }
        }

        private void ExtractEntry(UnixCompress z, DpsDocument doc, string inputFile, byte[] inputBuffer = null)
        {
            try
            {
                // Each extraction writes into its own new temp folder.
                string outputFile = Path.Combine(GenerateUniqueTemp(), GenerateUniqueFileName(doc.FileTitle));
                if (inputBuffer == null)
                {
                    if (!z.UncompressFile(inputFile, outputFile))
                        throw new ExtractionException(ChilkatErrorToString(z.LastErrorXml));
                }
                else if (!z.UncompressMemToFile(inputBuffer, outputFile))
                    throw new ExtractionException(ChilkatErrorToString(z.LastErrorXml));
                   

                doc.TempFile = outputFile;
                if (!File.Exists(doc.TempFile)) throw new FileNotFoundException(FileNotFoundMessage);

                // The document size is replaced with the length of the decompressed file.
                doc.Size = new FileInfo(doc.TempFile).Length;
            }
            catch (ExtractionException)
            {
                // ExtractionExceptions pass through unchanged, so Chilkat error text is not
                // wrapped twice; other exceptions are wrapped.
                throw;
            }
            catch (Exception ex)
            {
                throw new ExtractionException(ex.Message, ex);
            }
        }

        private DpsDocument ExpandZ(UnixCompress z, DpsDocument parent, byte[] compressedBuffer = null)
        {
            if (Cancelled) return null;
            // The single member is named after the parent's title with its extension stripped, at
            // offset 1, and has no date. Its uncompressed size starts at 0 and is filled in once
            // the data is decompressed.
            var doc = parent.NewArchiveEntry(FileExtensions.StripExtension(parent.FileTitle).GetFileNameSafe(), string.Empty,
                1, GetArchiveSize(parent.WorkingFile, compressedBuffer), 0, "", default(DateTime));
            DocumentExpanded(doc);
            // With no sub-processes requested, only the listing entry is produced and nothing is
            // decompressed.
            if (ListingSubProcesses == SubProcessFlags.None) return doc;

            byte[] buffer = null;
            // Large members are decompressed to a temp file; the others are decompressed into
            // memory, from the buffer when one was given or from the parent's file otherwise.
            if (ExtractionRequired(doc))
            {
                ExtractEntry(z, doc,  parent.WorkingFile, compressedBuffer);
            }
            else
            {
                if (compressedBuffer == null)
                {
                    buffer = z.UncompressFileToMem(parent.WorkingFile);
                }
                else
                {
                    buffer = z.UncompressMemory(compressedBuffer);
                }
                if (buffer == null) throw new BufferAccessException(NullBufferMessage);
                // For in-memory members, the size becomes the decompressed byte count.
                doc.Size = buffer.Length;
            }

            SubProcessArchiveEntry(doc, buffer);

            return doc;
        }
    }
    #endregion
}
