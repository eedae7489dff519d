/*
 * Lists and decompresses entries inside compressed containers using Chilkat components: a shared
 * base class, plus expanders for bzip2 and gzip streams that each hold exactly one data object.
 * Each Build* factory creates a Chilkat component and unlocks it, throwing
 * UnauthorizedAccessException if the unlock fails. ExpandAll and ExpandSingle create one child
 * entry for the decompressed stream and fill it either in memory or through a temp file, as
 * ExtractionRequired decides. They then pass it to SubProcessArchiveEntry, which runs
 * identification, hashing, metadata, decryption, caching, content extraction and nested expansion
 * in that order. ExtractFile follows a UriNavigator path and hands decompressed data on to the
 * next expander until it reaches the endpoint.
 */
using Chilkat;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.FileIdentification;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Directory = System.IO.Directory;

namespace IXVARO.Dps.Archive
{
    /// <summary>
    /// Shared base for Chilkat-backed expanders: it holds the unlock factories, the per-entry
    /// processing pipeline, the translation of Chilkat error XML into text, and size helpers.
    /// </summary>
    public abstract class ArchiveExpanderBase : ExpanderBase
    {
        /// <summary>
        /// Every Build* factory passes this value to UnlockComponent, so one value serves all four
        /// Chilkat components.
        /// </summary>
        public const string ChilkatBundleKey = "CHILKAT_UNLOCK_CODE";
        public const int MaxFilesPerFolder = 1000;

        /// <summary>
        /// These are expression-bodied properties and are evaluated on each access, so each message
        /// names the ExpanderType of the concrete subclass.
        /// </summary>
        protected string FileNotFoundMessage => $"Extraction failed, file not found ({ExpanderType})";
        protected string NullBufferMessage => $"Entry returned a null buffer";
        protected string EncryptedEntryMessage => $"Entry is encrypted and cannot be accessed ({ExpanderType})";
        protected string EncryptedArchiveMessage => $"Archive is encrypted and cannot be opened ({ExpanderType})";
        protected string EncryptedArchiveContentsMessage => $"Archive contains enrypted entries ({ExpanderType})";
        protected string ArchiveOpenFailureMessage => $"Failed to open archive ({ExpanderType})";

        /// <summary>
        /// Returns an unlocked Zip component, or throws UnauthorizedAccessException if
        /// UnlockComponent returns false. The caller owns the returned object and must dispose it.
        /// </summary>
        internal static Zip BuildZip()
        {
            var zip = new Zip();
            if (!zip.UnlockComponent(ChilkatBundleKey))
                throw new UnauthorizedAccessException("Vendor license key [chilkat-zip] is invalid.");
            return zip;
        }

        /// <summary>
        /// Follows the same unlock-or-throw pattern as BuildZip, for Chilkat's UnixCompress
        /// component.
        /// </summary>
        internal static UnixCompress BuildZ()
        {
            var z = new UnixCompress();
            if (!z.UnlockComponent(ChilkatBundleKey))
                throw new UnauthorizedAccessException("Vendor license key [chilkat-unixcompress(z)] is invalid.");
            return z;
        }

        internal static Gzip BuildGzip()
        {
            Gzip gz = new Gzip();
            if (!gz.UnlockComponent(ChilkatBundleKey))
                throw new UnauthorizedAccessException("Vendor license key [chilkat-gzip] is invalid.");
            return gz;
        }

        internal static Bz2 BuildBzip()
        {
            Bz2 bz = new Bz2();
            if (!bz.UnlockComponent(ChilkatBundleKey))
                throw new UnauthorizedAccessException("Vendor license key [chilkat-bz2] is invalid.");
            return bz;
        }

        /// <summary>
        /// Runs each enabled step on one entry. A null docBuffer means the entry's data is read
        /// from its file rather than from memory. resumeAtOffset is only forwarded to a nested
        /// expander as its StartAtOffset.
        /// </summary>
        public virtual void SubProcessArchiveEntry(DpsDocument doc, byte[] docBuffer = null, Int32 resumeAtOffset = 0)
        {
            Log.Debug($"... SubProcessArchiveEntry [{CurrentOffset}] - File:{doc.CompositeName}");
            // Identification is skipped if it has already been applied to this document. It runs
            // first because the hashing check below reads doc.FileCat.
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Identify) &&
                !doc.AppliedProcesses.HasFlag(SubProcessFlags.Identify))
            {
                IdentifyFiletype(doc, docBuffer);
            }

            if (ListingSubProcesses.HasFlag(SubProcessFlags.Hash) && HashArchiveItems)
            {
                // Email entries are hashed here only when AnalysisPerformsAllHashing is set;
                // otherwise this step leaves them unhashed.
                if (!doc.FileCat.IsEmail() || AnalysisPerformsAllHashing)
                {
                    HashDocument(doc, docBuffer);
                }
            }

            if (ListingSubProcesses.HasFlag(SubProcessFlags.Meta))
            {
                ExtractMetadata(doc, docBuffer);
                // Decrypt takes the buffer by ref, so it can replace docBuffer. Metadata is then
                // extracted a second time so that it reflects the decrypted data.
                if (doc.IsEncrypted == true)
                {
                    //Decrypt & re-extract metadata
                    Decrypt(doc, ref docBuffer, true);
                    ExtractMetadata(doc, docBuffer);
                }
            }
            else if (IsEncrypted(doc, docBuffer))
            {
                Decrypt(doc, ref docBuffer, true);
            }

            // Staging happens after any decryption and before content extraction and expansion, so
            // it sees the buffer those later steps use.
            StageContainerForCaching(doc, docBuffer);

            if (ListingSubProcesses.HasFlag(SubProcessFlags.Content) && IsEligibleForContentExtraction(doc, docBuffer))
            {
                ExtractContent(doc, docBuffer, false);
            }

            if (IsExpandable(doc))
            {
                ExpanderBase subExpander = CreateSubExpander(doc);
                subExpander.StartAtOffset = resumeAtOffset;
                // A nested expander that cannot read from memory gets the buffer written to a
                // unique temp file. doc.TempFile is set and docBuffer is nulled so that ExpandAll
                // reads from disk. If the write fails, the error is recorded on the document and
                // nested expansion is skipped without throwing.
                if (!subExpander.SupportsBufferedInput && docBuffer != null)
                {
                    try
                    {
                        var subTempDir = GenerateUniqueTemp();
                        var tempFile = Path.Combine(subTempDir,
                            ExpanderBase.GenerateUniqueFileName(doc.FileTitle));
                        PutUncompressedBuffer(docBuffer, tempFile);
                        doc.TempFile = tempFile;
                        docBuffer = null;
                    }
                    catch (Exception ex)
                    {
                        doc.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
                        return;
                    }
                }
                subExpander.ExpandAll(doc, docBuffer);
                // The nested expander is disposed right after use, if it is disposable.
                subExpander.DisposeIfDisposable();
            }
            Log.Debug($"... SubProcessArchiveEntry END");
        }


        /// <summary>
        /// FileMode.Create truncates any existing file of that name, so the file holds exactly the
        /// buffer's bytes.
        /// </summary>
        protected static void PutUncompressedBuffer(byte[] uncompressedBuffer, string fileName)
        {
            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                fileStream.Write(uncompressedBuffer, 0, uncompressedBuffer.Length);
            }
        }


        /// <summary>
        /// Joins the error texts with commas. For example, two error elements reading "a" and "b"
        /// give "a,b", and a null or empty input gives an empty string.
        /// </summary>
        public static string ChilkatErrorToString(string lastErrorXml)
        {
            var errorArray = ChilkatErrorToArray(lastErrorXml);
            return string.Join(",", errorArray);
        }

        /// <summary>
        /// Collects the inner text of every element named error at any depth in the XML. Null or
        /// empty input yields an empty array. Any parse failure yields a single placeholder message
        /// instead of an exception, so callers building exception text from it do not fail here.
        /// </summary>
        protected static string[] ChilkatErrorToArray(string lastErrorXml)
        {
            try
            {
                if (string.IsNullOrEmpty(lastErrorXml))
                    return new string[0];
                var lastErrorDoc = new XmlDocument();
                lastErrorDoc.LoadXml(lastErrorXml);
                var errorNodes = lastErrorDoc.SelectNodes("//error");
                var output = new string[errorNodes.Count];
                for (int i = 0; i < errorNodes.Count; i++)
                {
                    output[i] = errorNodes.Item(i).InnerText;
                }
                return output;
            }
            catch
            {
                return new[] {"Unknown, failed to parse error data"};
            }
        }

        /// <summary>
        /// A non-null buffer takes precedence: with a 512-byte buffer and an existing file, the
        /// result is 512. Without a buffer, the file's size is used, and if the file does not exist
        /// the result is 0.
        /// </summary>
        protected long GetArchiveSize(string fileName, byte[] buffer = null)
        {
            if (buffer != null)
            {
                return buffer.Length;
            }

            if (FileExtensions.Exists(fileName))
            {
                return FileExtensions.GetFileSize(fileName);
            }

            return 0;
        }

        /// <summary>
        /// When capture is disabled, DateTime.MinValue is returned in place of the entry's own
        /// timestamp.
        /// </summary>
        protected DateTime GetLastModForEntry(DateTime lastModFromEntry)
        {
            if (!ArchiveExpanderOptions.CaptureLastModFromArchive) 
                return DateTime.MinValue;
            return lastModFromEntry;
        }

    }

    //Decompresses only a single data object and does not operate on archive file-trees.
    public class BZip2Expander : ArchiveExpanderBase
    {
        #region Overrides

        public override Expanders ExpanderType => Expanders.Bz2Expander;

        /// <summary>
        /// Builds and immediately disposes a Bz2 component, so an invalid unlock fails when the
        /// expander is constructed rather than on first use.
        /// </summary>
        public BZip2Expander()
        {
            using (var bz = BuildBzip()) { }
        }

        /// <summary>
        /// Marks the parent as expanded before decompressing. Every exception, including an unlock
        /// failure, is recorded on the parent and logged rather than rethrown.
        /// </summary>
        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            try
            {
                if (Cancelled)
                {
                    return;
                }

                parent.AppliedProcesses |= SubProcessFlags.Expand;

                using (var bz = BuildBzip())
                {
                    ExpandBz(bz, parent, parentBuffer);
                }
            }
            catch (Exception ex)
            {
                parent.Exceptions.Add(new ListingException(Expanders.Bz2Expander, ex.Message, ex));
                Log.Error($"Error in ExpandAll Parent:{parent.FullPath}  Offset:{CurrentOffset}" + Environment.NewLine + ex.ToLogMessage());
            }
        }

        /// <summary>
        /// A bz2 stream holds one object, so targetUri is used only in the error log. The result is
        /// null if the expansion was cancelled or failed.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            DpsDocument outDoc = null;

            try
            {
                using (var bz = BuildBzip())
                {
                    outDoc = ExpandBz(bz, parentDoc, parentBuffer);
                }
            }
            catch (Exception ex)
            {
                parentDoc.Exceptions.Add(new ListingException(Expanders.Bz2Expander, ex.Message, ex));
                Log.Error("Error in ExpandSingle Parent:" + parentDoc.FullPath + "  uri:" + targetUri.CompositeName + Environment.NewLine + ex.ToLogMessage());
            }

            return outDoc;
        }


        public override void ExtractFile(string fileName, byte[] buffer, UriNavigator navigator)
        {
            if (Cancelled)
            {
                return;

            }

            using (var bz = BuildBzip())
            {
                // At the last point of the path, the data is decompressed straight into
                // navigator.OutputFile, and a false return becomes an ExtractionException carrying
                // Chilkat's error text.
                if (navigator.IsEndPoint)
                {
                    if (buffer != null)
                    {
                        if (!bz.UncompressMemToFile(buffer, navigator.OutputFile))
                            throw new ExtractionException(ChilkatErrorToString(bz.LastErrorXml));
                    }
                    else
                    {
                        if (!bz.UncompressFile(fileName, navigator.OutputFile))
                            throw new ExtractionException(ChilkatErrorToString(bz.LastErrorXml));
                    }
                }
                else
                {
                    // The index is advanced first, so CurrentPoint is the next hop whose provider
                    // picks the nested expander, and PreviousPoint is this stream whose name
                    // labels the decompressed data.
                    navigator.CurrentPointIndex++;
                    var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);

                    // Data is handed over in memory only when the size test on this (compressed)
                    // input does not require extraction and the nested expander accepts buffers.
                    // Otherwise the data is decompressed into TempDirectory, and the temp path is
                    // recorded on the navigator and passed on with a null buffer.
                    if (!ExtractionRequired(GetArchiveSize(fileName, buffer)) && subExpander.SupportsBufferedInput)
                    {
                        if (buffer != null)
                        {
                            subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, bz.UncompressMemory(buffer),
                                navigator);
                        }
                        else
                        {
                            subExpander.ExtractFile(navigator.PreviousPoint.CompositeName,
                                bz.UncompressFileToMem(fileName), navigator);
                        }
                    }
                    else
                    {
                        var tempFile = Path.Combine(TempDirectory,
                            ExpanderBase.GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                        if (buffer != null)
                        {
                            bz.UncompressMemToFile(buffer, tempFile);
                        }
                        else
                        {
                            bz.UncompressFile(fileName, tempFile);
                        }

                        navigator.CurrentPoint.TempFile = tempFile;
                        subExpander.ExtractFile(tempFile, null, navigator);
                    }

                    subExpander.DisposeIfDisposable();
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates one child entry named after the parent's title with its extension stripped,
        /// sized at first by the compressed input, and returns it. The result is null if cancelled.
        /// </summary>
        private DpsDocument ExpandBz(Bz2 bz, DpsDocument parent, byte[] compressedBuffer = null)
        {
            if (Cancelled)
            {
                return null;
            }

            //Create a child entry for the compressed object
            var childEntry = parent.NewArchiveEntry(
                FileExtensions.GetFileNameSafe(FileExtensions.StripExtension(parent.FileTitle)), string.Empty, 1,
                GetArchiveSize(parent.WorkingFile, compressedBuffer));
            // The entry is reported before any decompression, so it is listed even when no further
            // processing is enabled.
            DocumentExpanded(childEntry);

            // With no processing flags set, the entry is only listed and nothing is decompressed.
            if (ListingSubProcesses == SubProcessFlags.None)
            {
                return childEntry;
            }

            byte[] uncompBuffer = null;
            // At this point the entry's size is still the compressed size, so this decision rests
            // on that size.
            if (ExtractionRequired(childEntry))
            {
                ExtractFile(bz, childEntry, parent.WorkingFile, compressedBuffer);
            }
            else
            {
                if (compressedBuffer == null)
                {
                    uncompBuffer = bz.UncompressFileToMem(parent.WorkingFile);
                }
                else
                {
                    uncompBuffer = bz.UncompressMemory(compressedBuffer);

                }

                if (uncompBuffer == null)
                {
                    // A null result from Chilkat becomes a BufferAccessException, which ExpandAll
                    // and ExpandSingle catch and record on the parent.
                    throw new BufferAccessException(NullBufferMessage);
                }

                // The compressed size is replaced with the decompressed length.
                childEntry.Size = uncompBuffer.Length;
            }

            // On the extraction path uncompBuffer stays null, so the pipeline works from the
            // TempFile that ExtractFile set.
            SubProcessArchiveEntry(childEntry, uncompBuffer);
            return childEntry;
        }


        /// <summary>
        /// Decompresses into a unique temp file, stores its path on the document, and sets the
        /// document's size to the file's length on disk. Every failure leaves as an
        /// ExtractionException: existing ones are rethrown unchanged and others are wrapped.
        /// </summary>
        private void ExtractFile(Bz2 bz, DpsDocument doc, string inputFile, byte[] inputBuffer = null)
        {
            try
            {
                var tempFile = Path.Combine(GenerateUniqueTemp(), ExpanderBase.GenerateUniqueFileName(doc.FileTitle));

                if (inputBuffer == null)
                {
                    if (!bz.UncompressFile(inputFile, tempFile))
                        throw new ExtractionException(ArchiveExpanderBase.ChilkatErrorToString(bz.LastErrorXml));
                }
                else
                {
                    if (!bz.UncompressMemToFile(inputBuffer, tempFile))
                        throw new ExtractionException(ArchiveExpanderBase.ChilkatErrorToString(bz.LastErrorXml));
                }

                doc.TempFile = tempFile;
                // A successful call that still leaves no file on disk is treated as a failure.
                if (!File.Exists(doc.TempFile))
                {
                    throw new FileNotFoundException(FileNotFoundMessage);
                }
                doc.Size = new FileInfo(doc.TempFile).Length;
            }
            catch (ExtractionException ex)
            {
                Log.Error("bz2 extraction error: " + ex.ToLogMessage());
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("bz2 extraction error: " + ex.ToLogMessage());
                throw new ExtractionException(ex.Message, ex);
            }
        }
    }


    //Decompresses only a single data object and does not operate on archive file-trees.
    public class GZipExpander : ArchiveExpanderBase
    {
        #region Overrides

        public override Expanders ExpanderType => Expanders.GzExpander;

        /// <summary>
        /// As in BZip2Expander, building and disposing a component makes an unlock failure surface
        /// at construction.
        /// </summary>
        public GZipExpander()
        {
            using (var gz = BuildGzip()) {}
        }

        /// <summary>
        /// The Gzip component is built outside the try, so an unlock failure escapes to the caller.
        /// CheckInput only records problems, so expansion is still attempted after a format
        /// mismatch.
        /// </summary>
        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            using (Gzip gz = BuildGzip())
            {
                CheckInput(parent, parentBuffer, gz);
                try
                {
                    if (Cancelled)
                    {
                        return;
                    }

                    parent.AppliedProcesses |= SubProcessFlags.Expand;

                    ExpandGz(gz, parent, parentBuffer);
                }
                catch (Exception ex)
                {
                    parent.Exceptions.Add(new ListingException(Expanders.GzExpander, ex.Message, ex));
                    Log.Error($"Error in ExpandAll Parent:{parent.FullPath}  Offset:{CurrentOffset}" + Environment.NewLine + ex.ToLogMessage());
                }
            }
        }

        /// <summary>
        /// Checks the gzip format of the buffer if one is given, otherwise of the working file. A
        /// mismatch or any error is added to the parent's exceptions and never thrown.
        /// </summary>
        private static void CheckInput(DpsDocument parent, byte[] parentBuffer, Gzip gz)
        {
            try
            {
                if (parentBuffer != null)
                {
                    if (!gz.ExamineMemory(parentBuffer))
                    {
                        throw new ParseException(FileCategory.Gz, SubProcessFlags.Expand, "(Format mismatch) File is not gzip.");
                    }
                }
                else if (!gz.ExamineFile(parent.WorkingFile))
                {
                    throw new ParseException(FileCategory.Gz, SubProcessFlags.Expand, "(Format mismatch) File is not gzip.");
                }
            }
            catch (Exception ex)
            {
                parent.Exceptions.Add(new ParseException(FileCategory.SevenZip, SubProcessFlags.Expand,
                    "Failed to open gzip file.", ex));
            }
        }

        /// <summary>
        /// Like ExpandAll, this checks the input first and then expands the single stream. Failures
        /// are recorded on the parent and the method returns null.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer, UriPoint targetUri)
        {
            using (Gzip gz = BuildGzip())
            {
                CheckInput(parentDoc, parentBuffer, gz);
                DpsDocument outDoc = null;

                try
                {
                    outDoc = ExpandGz(gz, parentDoc, parentBuffer);
                }
                catch (Exception ex)
                {
                    parentDoc.Exceptions.Add(new ListingException(Expanders.GzExpander, ex.Message, ex));
                    Log.Error("Error in ExpandSingle Parent:" + parentDoc.FullPath + "  uri:" + targetUri.CompositeName + Environment.NewLine + ex.ToLogMessage());
                }

                return outDoc;
            }
        }

        /// <summary>
        /// Follows the same navigator walk as the bz2 version, using a Gzip component for
        /// decompression.
        /// </summary>
        public override void ExtractFile(string fileName, byte[] buffer, UriNavigator navigator)
        {
            if (Cancelled)
            {
                return;

            }

            using (var gzip = BuildGzip())
            {
                if (navigator.IsEndPoint)
                {

                    if (buffer != null)
                    {
                        if (!gzip.UncompressMemToFile(buffer, navigator.OutputFile))
                            throw new ExtractionException(ChilkatErrorToString(gzip.LastErrorXml));
                    }
                    else
                    {
                        if (!gzip.UncompressFile(fileName, navigator.OutputFile))
                            throw new ExtractionException(ChilkatErrorToString(gzip.LastErrorXml));
                    }
                }
                else
                {
                    navigator.CurrentPointIndex++;
                    var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);

                    if (!ExtractionRequired(GetArchiveSize(fileName, buffer)) && subExpander.SupportsBufferedInput)
                    {
                        if (buffer != null)
                        {
                            subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, gzip.UncompressMemory(buffer), navigator);
                        }
                        else
                        {
                            subExpander.ExtractFile(navigator.PreviousPoint.CompositeName,
                                gzip.UncompressFileToMem(fileName), navigator);
                        }
                    }
                    else
                    {
                        var tempFile = Path.Combine(TempDirectory,
                            ExpanderBase.GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                        if (buffer != null)
                        {
                            gzip.UncompressMemToFile(buffer, tempFile);
                        }
                        else
                        {
                            gzip.UncompressFile(fileName, tempFile);
                        }

                        navigator.CurrentPoint.TempFile = tempFile;
                        subExpander.ExtractFile(tempFile, null, navigator);
                    }

                    subExpander.DisposeIfDisposable();
                }
            }
        }
        #endregion

        /// <summary>
        /// Unlike bz2, the child entry's name and comment come from the Gzip component's Filename
        /// and Comment properties. They are read before this method decompresses anything.
        /// </summary>
        private DpsDocument ExpandGz(Gzip gzip, DpsDocument parent, byte[] compressedBuffer = null)
        {
            if (Cancelled)
            {
                return null;
            }

            //Create a child entry for the compressed object
            var childEntry = parent.NewArchiveEntry(
                FileExtensions.GetFileNameSafe(gzip.Filename), string.Empty, 1,
                GetArchiveSize(parent.WorkingFile, compressedBuffer),
                comment: gzip.Comment);
            DocumentExpanded(childEntry);

            if (ListingSubProcesses == SubProcessFlags.None)
            {
                return childEntry;
            }

            byte[] uncompBuffer = null;

            if (ExtractionRequired(childEntry))
            {
                ExtractFile(gzip, childEntry, parent.WorkingFile, compressedBuffer);
            }
            else
            {
                if (compressedBuffer == null)
                {
                    uncompBuffer = gzip.UncompressFileToMem(parent.WorkingFile);
                }
                else
                {
                    uncompBuffer = gzip.UncompressMemory(compressedBuffer);

                }

                if (uncompBuffer == null)
                {
                    throw new BufferAccessException(NullBufferMessage);
                }

                childEntry.Size = uncompBuffer.Length;
            }

            SubProcessArchiveEntry(childEntry, uncompBuffer);
            return childEntry;
        }


        /// <summary>
        /// Mirrors the bz2 temp-file extraction, but logs the exception's full ToString.
        /// </summary>
        private void ExtractFile(Gzip gzip, DpsDocument doc, string inputFile, byte[] inputBuffer = null)
        {
            try
            {
                var tempFile = Path.Combine(GenerateUniqueTemp(), ExpanderBase.GenerateUniqueFileName(doc.FileTitle));

                if (inputBuffer == null)
                {
                    if (!gzip.UncompressFile(inputFile, tempFile))
                        throw new ExtractionException(ArchiveExpanderBase.ChilkatErrorToString(gzip.LastErrorXml));
                }
                else
                {
                    if (!gzip.UncompressMemToFile(inputBuffer, tempFile))
                        throw new ExtractionException(ArchiveExpanderBase.ChilkatErrorToString(gzip.LastErrorXml));
                }

                doc.TempFile = tempFile;
                if (!File.Exists(doc.TempFile))
                {
                    throw new FileNotFoundException(FileNotFoundMessage);
                }
                doc.Size = new FileInfo(doc.TempFile).Length;
            }
            catch (ExtractionException ex)
            {
                Log.Error("gzip extraction error: " + ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("gzip extraction error: " + ex.ToString());
                throw new ExtractionException(ex.Message, ex);
            }
        }
    }
}
