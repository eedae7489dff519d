/*
 * Expands the files stored under an embeddings folder of an OpenXML zip package into child
 * documents, and later extracts one of them again by following a navigator path. ExpandAll opens
 * the package through a Chilkat zip and walks its entries, creating a child for each embedding
 * whose locator is the entry index, prefixed by the parent password when one is set. Each entry is
 * either read into memory or written to a temp file, depending on ExtractionRequired. Entries
 * named like OleObjectN.bin are OLE storages and are unwrapped to their inner object first.
 * ExtractFile reopens the package, finds the entry by index, and either writes it out at an end
 * point or hands it to the next expander.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Chilkat;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using Independentsoft.IO.StructuredStorage;
using IXVARO.Dps.Archive;
using IXVARO.Dps.FormatHelpers;
using Stream = System.IO.Stream;

namespace IXVARO.Dps.Compound
{
    public class OpenXmlExpander : CompoundExpanderBase
    {
        #region IExpander Implementation
        public override Expanders ExpanderType
        {
            get { return Expanders.OpenXmlExpander; }
        }

        /// <summary>
        /// Marks Expand as applied before the IsCompound check, so non-compound documents are still
        /// recorded as processed. At the end, IsCompound is set to whether any embedding was
        /// expanded, which also makes it false after a caught exception or in a package with no
        /// embeddings.
        /// </summary>
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            if (!ExpandCompoundDocuments)
                return;

            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
            if (!parentDoc.IsCompound)
                return;

            var atLeastOneDocExpanded = false;

            try
            {
                // Non-zip input returns before the final IsCompound assignment, so the flag keeps
                // its earlier value.
                if (!ZipHelper.IsZip(parentDoc.WorkingFile, parentBuffer))
                    return;

                #region Open Package
                using (var zip = BuildZip())
                {
                    //we know this is an open style document, no need to check further
                    var zipExpander = new ZipExpander {DecryptionProvider = DecryptionProvider};
                    // Opens the package with no password, using this expander's decryption
                    // provider.
                    zipExpander.OpenZip(zip, parentDoc.WorkingFile, null, parentBuffer);
                    
                    if (zip.FileCount == 0) return;
                    #endregion

                    for (var i = 0; i < zip.NumEntries; i++)
                    {
                        if (Cancelled) break;

                        // Entry paths are normalised to backslashes, so
                        // "word/embeddings/oleObject1.bin" matches "\embeddings\". Directories and
                        // entries with "embeddings" at the root of the package are skipped. The
                        // loop index becomes the child's locator, and a cancellation stops the
                        // loop before the next entry.
                        var entry = zip.GetEntryByIndex(i);

                        //we only care about files in an embeddings folder
                        if (!entry.IsDirectory && (entry.FileName ?? "").Replace("/", "\\").Contains(@"\embeddings\"))
                        {
                            atLeastOneDocExpanded |= ExpandEntry(parentDoc, i, entry);
                        }
                    }

                    zip.CloseZip();
                }
            }
            catch (Exception exc)
            {
                // A failure while opening or walking the package is recorded on the parent instead
                // of thrown; embeddings expanded before the failure still count.
                parentDoc.Exceptions.Add(new ListingException(Expanders.OpenXmlExpander, ExpandErrorMessage ,exc));
            }

            parentDoc.IsCompound = atLeastOneDocExpanded;
        }

        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            DecryptFileForExtractionIfEncrypted(ref parentFileName, ref parentBuffer, navigator);

            #region Open Package
            using (var zip = BuildZip())
            {
                var zipExpander = new ZipExpander();
                zipExpander.OpenZip(zip, parentFileName, navigator.CurrentPoint.Password, parentBuffer);

                // The locator of the current point is read as the zip entry index that ExpandEntry
                // recorded.
                var entryIndex = Convert.ToInt32(navigator.CurrentPoint.Locator);
                var entry = zip.GetEntryByIndex(entryIndex);

                if (navigator.IsEndPoint)
                {
                    #region End Point
                    // At the end point, the entry's timestamp is stored in UTC and the entry is
                    // written to the output file, unwrapped if it is an OLE object. An OpenXml
                    // workbook is then unhidden.
                    navigator.CurrentPoint.LastMod = entry.FileDateTime.ToUniversalTime();
                    //Send file to the output location.
                    ExtractEmbedToFile(entry, navigator.OutputFile);
                    UnHideExcelWorkbookIfRequired(navigator.OutputFile, true);
                    #endregion
                }
                else
                {
                    #region Intermediate Point
                    //Derive Dpsdocument to pass into expanders and build recursive list of expanders.
                    navigator.CurrentPointIndex++;
                    // The point index is advanced first, so the sub-expander is created for the
                    // next point's provider and PreviousPoint now refers to this package.
                    var nextExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);
                    

                    //Attempt to use the same name as the parent to avoid file name lengthening.
                    if (!ExtractionRequired(entry.UncompressedLength64, entry.CompressedLength64) && nextExpander.SupportsBufferedInput)
                    {
                        // An entry that needs no extraction, handed to an expander that reads
                        // buffers, is passed in memory under the parent's composite name, so no
                        // temp file is made.
                        nextExpander.ExtractFile(navigator.PreviousPoint.CompositeName, ExtractEmbedToBuffer(entry).Data, navigator);
                    }
                    else
                    {
                        //need to extract
                        var outputFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                        // Otherwise the entry is written to a uniquely named temp file, which is
                        // recorded on the navigator point and passed on with a null buffer.
                        ExtractEmbedToFile(entry, outputFile);

                        navigator.CurrentPoint.TempFile = outputFile;
                        nextExpander.ExtractFile(outputFile, null, navigator);
                    }

                    GCHelper.DisposeIfDisposable(nextExpander);
                    #endregion
                }

                zip.CloseZip();
            }
            #endregion
        }
        #endregion

        #region Private Supporting Methods

        /// <summary>
        /// Creates the child with the next offset, then fills it from a temp file or from memory.
        /// An extraction error is recorded on the parent and returns false. A null result, which
        /// comes from an OLE object that BiffExpander could not extract from, also returns false.
        /// </summary>
        private bool ExpandEntry(DpsDocument parentDoc, int entryIndex, ZipEntry entry)
        {
            var tempDir = "";

            var fileName = (entry.FileName ?? "").Replace("/", "\\").GetFileNameSafe();

            var locator = entryIndex.ToString();
            // Example: password "pw" and index 3 give the locator "pw\v3".
            if (!string.IsNullOrEmpty(parentDoc.Password))
                locator = string.Format("{0}\v{1}", parentDoc.Password, locator);

            var childDoc = parentDoc.NewCompoundDocumentEntry(fileName, ++CurrentOffset, locator, entry.UncompressedLength);

            EmbeddedFile result;

            try
            {
                if (ExtractionRequired(childDoc))
                {
                    #region Extract Decide on Temp Directory and Build Filename
                    if (string.IsNullOrEmpty(tempDir))
                    {
                        tempDir = GenerateUniqueTemp();
                    }

                    var tempFile = Path.Combine(tempDir, GenerateUniqueFileName(entry.FileName));
                    result = ExtractEmbedToFile(entry, tempFile);
                    childDoc.TempFile = result.TempFileName;
                    #endregion
                }
                else
                {
                    result = ExtractEmbedToBuffer(entry);
                }
            }
            catch (Exception exc)
            {
                parentDoc.Exceptions.Add(new ListingException(Expanders.OpenXmlExpander, exc.Message, exc));
                return false;
            }

            if (result == null)
            {
                return false;
            }

            // A title found inside an unwrapped OLE object replaces the zip entry's file name.
            if (!string.IsNullOrEmpty(result.FileTitle))
            {
                childDoc.FileTitle = result.FileTitle.GetFileNameSafe();
            }

            // Runs after the title change, so generic titles such as "Package.bin" from inside the
            // object can still get a real extension. The data passed on is null for a non-OLE
            // entry that went to a temp file.
            ImproveFileTitleIfPossible(childDoc, result.Data);
            DocumentExpanded(childDoc);
            SubProcessArchiveEntry(childDoc, result.Data, 0);

            return true;
        }

        /// <summary>
        /// Inflates the whole entry in memory. An empty result is an error only when Chilkat
        /// reported one, so a truly empty entry passes through. Encryption errors become
        /// EncryptedFileException and other errors BufferAccessException.
        /// </summary>
        private EmbeddedFile ExtractEmbedToBuffer(ZipEntry entry)
        {
            var data = entry.Inflate();
            
            if (data.Length == 0 && ArchiveExpanderBase.ChilkatErrorToArray(entry.LastErrorXml).Length > 0)
            {
                if (ZipExpander.IsEncryptedError(entry.LastErrorXml))
                {
                    throw new EncryptedFileException(EncryptedEntryMessage);
                }
                else
                {
                    throw new BufferAccessException(string.Format("Unable to decompress archive entry. Message: {1}",
                        entry.FileName, ChilkatErrorToString(entry.LastErrorXml)));
                }
            }

            // Only non-empty OleObjectN.bin entries are unwrapped; the result is null when the
            // storage holds nothing extractable.
            if (IsOleObjectEmbed(entry.FileName) && (data.Length > 0))
            {
                using (Stream stream = new MemoryStream(data))
                {
                    EmbeddedFile extractedData = new EmbeddedFile();
                    try
                    {
                        extractedData = UnwrapBinFile(stream);

                    }
                    catch (Exception exception)
                    {
                        throw new ExtractionException(
                            string.Format("Unable to extract OLE Embedded object \"{0}\"", entry.FileName), exception);
                    }

                    return extractedData;


                }
            }
            else
            {
                return new EmbeddedFile {Data = data};
            }
        }
        /// <summary>
        /// Renames the entry to the target's file name and has Chilkat extract it into the target's
        /// directory, so the file lands exactly at outputFile. The original entry name is saved
        /// first because the OLE check below must use it, not the temp name.
        /// </summary>
        private EmbeddedFile ExtractEmbedToFile(ZipEntry entry, string outputFile)
        {
            var entryFileName = entry.FileName;

            try
            {
                entry.FileName = Path.GetFileName(outputFile);
                if (!entry.ExtractInto(Path.GetDirectoryName(outputFile)))
                {
                    if (ZipExpander.IsEncryptedError(entry.LastErrorXml))
                    {
                        throw new EncryptedFileException(EncryptedEntryMessage);
                    }

                    throw new ExtractionException(ChilkatErrorToString(entry.LastErrorXml));
                }

                if (!File.Exists(outputFile))
                {
                    throw new FileNotFoundException(FileNotFoundMessage);
                }
            }
            catch (EncryptedFileException)
            {
                throw;
            }
            catch (ExtractionException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Failures other than the two rethrown types, such as I/O errors, are wrapped so
                // callers see an ExtractionException.
                throw new ExtractionException(exception.Message, exception);
            }

            var extractedData = new EmbeddedFile();

            // For a non-empty OLE object, the raw file at outputFile is replaced by the unwrapped
            // bytes at the same path. A zero-byte file is kept as it is.
            if (IsOleObjectEmbed(entryFileName) && !IsZeroByte(outputFile))
            {
                using (Stream stream = File.OpenRead(outputFile))
                {
                    try
                    {
                        extractedData = UnwrapBinFile(stream);

                    }
                    catch (Exception exception)
                    {
                        throw new ExtractionException(
                            string.Format("Unable to extract OLE Embedded object \"{0}\"", entryFileName), exception);
                    }
                }

                // When nothing could be unwrapped, null is returned before the file is rewritten.
                if (extractedData == null)
                    return null;

                File.Delete(outputFile);
                File.WriteAllBytes(outputFile, extractedData.Data);

                extractedData.TempFileName = outputFile;
            }
            else
            {
                extractedData.TempFileName = outputFile;
            }

            return extractedData;
        }

        /// <summary>
        /// Matches on the file-name part only, ignoring case, so names such as "oleObject1.bin" and
        /// "OLEOBJECT12.bin" both match.
        /// </summary>
        private bool IsOleObjectEmbed(string entryName)
        {
            var fileName = (entryName ?? "").GetFileNameSafe();
            return DetectOleObjectRex.IsMatch(fileName);
        }

        private bool IsZeroByte(string filepath)
        {
            var fInfo = new FileInfo(filepath);
            return fInfo.Length == 0;
        }

        /// <summary>
        /// Reads the root storage from the OLE stream, copies its directory entries into a new
        /// Storage, and lets BiffExpander pull out the embedded object. Returns null when it finds
        /// none.
        /// </summary>
        private EmbeddedFile UnwrapBinFile(Stream inputStream)
        {
            var data = new EmbeddedFile();

            var rootDirectory = OleHelper.GetRootStorage(inputStream);
            var storage = new Storage();
            storage.DirectoryEntries.AddRange(rootDirectory.DirectoryEntries);

            if (BiffExpander.TryExtractFromStorage(storage, out data))
            {
                return data;
            }

            return null;
        }

        // ReSharper disable once InconsistentNaming
        private static Regex DetectOleObjectRex =
            new Regex("OleObject[0-9]+.bin", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

    }
}
