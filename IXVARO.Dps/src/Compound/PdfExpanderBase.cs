/*
 * Lists and extracts files embedded in PDFs, counting both entries of the Names/EmbeddedFiles name
 * tree and FileAttachment annotations on pages. ExpandAll opens a reader on the parent and hands
 * it to ExpandPdf; ExpandAttachment is the per-entry step that builds a child DpsDocument,
 * extracts its bytes to memory or a temp file, and passes it on to sub-processing. ExtractFile
 * walks a UriNavigator path: it resolves the current point to an embedded entry and either writes
 * it to the requested output or extracts it to a temp file and hands the rest of the path to the
 * next expander. Every reader opened here is closed through CloseReader in a finally block.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using IXVARO.Dps.FormatHelpers;
using IXVARO.Dps.ContainerProgress;
using iTextSharp.text.pdf;
using VELMELIA.GenUtils.Windows;
using VELMELIA.GenUtils.Util;
using VELMELIA.Logging;


namespace IXVARO.Dps.Compound
{
    public abstract partial class PdfExpanderBase : CompoundExpanderBase
    {       
        //-------------------------------  Public interfaces --------------------------------
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            Log.Debug("PdfPortfolio::ExpandAll - File:{0}", parentDoc.FullPath);
            PdfReader reader = null;

            try
            {
                // Failures from opening or expanding are recorded on the parent document rather
                // than thrown, so one bad PDF does not abort the whole listing.
                reader = PdfHelper.OpenPdfReader(parentDoc.WorkingFile, parentBuffer, string.Empty);
                // Cancellation is checked only after the open, so the Expand flag is set only for
                // a document that was opened and is really being walked.
                if (Cancelled) return;

                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
                ExpandPdf(reader, parentDoc);
            }
            catch (Exception ex)
            {
                // Whatever ExpandPdf has already added stays in place; only the exception is
                // attached to the parent.
                parentDoc.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));                
            }
            finally
            {
                CloseReader(reader);
            }
        }

        //-----------------------------------------------------------------
        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            // Decryption runs first because it may replace both the file name and the buffer that
            // the reader below opens.
            DecryptFileForExtractionIfEncrypted(ref parentFileName, ref parentBuffer, navigator);
            PdfReader reader = null;

            try
            {
                reader = PdfHelper.OpenPdfReader(parentFileName, parentBuffer, string.Empty);
                // The entry and its size come from the navigator's current point, so the index
                // must still point at this PDF's own entry here.
                PdfEntry pdfEntry = GetPdfEntry(navigator.CurrentPoint, reader);
                int size = GetSize(pdfEntry.FileEntry);
                if (navigator.IsEndPoint)
                {
                    ExtractDictionaryToFile(pdfEntry.FileEntry, size, navigator.OutputFile);
                }
                else
                {
                    // The index is advanced before CreateSubExpander because the provider of the
                    // next point picks the expander; after the increment, PreviousPoint is the
                    // entry just resolved, whose name seeds the temp file name.
                    navigator.CurrentPointIndex++;
                    var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);

                    //------------- extract to a temp file -----------
                    string outputFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                    // The inner file is always staged on disk here, and the sub-expander gets a
                    // null buffer and the temp path.
                    ExtractDictionaryToFile(pdfEntry.FileEntry, size, outputFile);


                    //let the next expander in the chain extract the inner the file.
                    navigator.CurrentPoint.TempFile = outputFile;
                    // Recording the temp path on the point lets later stages know which file the
                    // chain produced.
                    subExpander.ExtractFile(outputFile, null, navigator);

                    // The sub-expander is released only on the success path; an exception from it
                    // skips this line.
                    GCHelper.DisposeIfDisposable(subExpander);
                }
            }
            finally
            {
                CloseReader(reader);
            }
        }
        
        
        //---------------------------------  Implementation ---------------------------------
        protected static void CloseReader(PdfReader reader)
        {
            // Apparently the reader only gets disposed if it was created through the FileStream constructor
            reader?.SafeFile?.Close();

            // Both steps tolerate a null reader, so callers can invoke this from a finally block
            // even when opening failed.
            reader?.Close();
        }
        
        /// <summary>
        /// Returns null for a missing dictionary, a dictionary whose Type is neither Filespec nor
        /// F, or one without an EF dictionary; only an embedded file yields an entry.
        /// </summary>
        private PdfEntry TryGetPdfEntry(PdfDictionary filespec, int pdfNumber)
        {
            if (filespec == null) return null;

            // ------------- ensure that this dictionary actually points to a file -------
            var subType = (PdfName)PdfReader.GetPdfObject(filespec.Get(PdfName.TYPE));
            // A missing Type is accepted; the name comparison is case-insensitive and uses the
            // names' string forms on both sides.
            if (subType != null && string.Compare(subType.ToString(), PdfName.Filespec.ToString(), true) != 0 && string.Compare(subType.ToString(), PdfName.F.ToString(), true) != 0)
                return null;
            // --------------------------------------------------------------------------


            //------------------- ensure the file is embedded -------------
            var efDic = (PdfDictionary)PdfReader.GetPdfObject(filespec.Get(PdfName.EF));
            if (efDic == null)
                return null;

            // FileEntry is the EF dictionary itself; the actual stream is fetched later from its F
            // key.
            return new PdfEntry { FileSpec = filespec, FileEntry = efDic, PdfNumber = pdfNumber };
        }

        /// <summary>
        /// Key read from the embedded stream's dictionary by GetSize; when present it is preferred
        /// over the stream's own Length.
        /// </summary>
        private static readonly PdfName DataLength = new PdfName("DL");

        /// <summary>
        /// Ties a file specification to its EF dictionary and the number that becomes the "#N"
        /// locator of the child document.
        /// </summary>
        public class PdfEntry
        {
            public PdfDictionary FileSpec { get; set; }
            public PdfDictionary FileEntry { get; set; }
            public int PdfNumber { get; set; }
        }

        

        /// <summary>
        /// Walks the table's values in its own enumeration order and fills the given entry from the
        /// value at the zero-based offset; an offset past the end leaves the entry unchanged.
        /// </summary>
        private void FindEntryByOffset(Hashtable nameTree, int offset, PdfEntry pdfEntry)
        {
            int i = 0;
            foreach (PdfObject pdfObj in nameTree.Values)
            {
                if (i == offset)
                {
                    pdfEntry.FileSpec = (PdfDictionary)PdfReader.GetPdfObject(pdfObj);
                    pdfEntry.FileEntry = (PdfDictionary)PdfReader.GetPdfObject(pdfEntry.FileSpec.Get(PdfName.EF));
                    break;
                }
                i++;
            }
        }

       
        

        //-----------------------------------------------------------------
        private int CountEmbeddedItems(PdfReader reader, PdfDictionary names)
        {
            // The total sums two sources, so one file that is both in the name tree and attached
            // through an annotation counts twice.
            int count = 0;
            
            //------------------------- Embedded item -------------------------
            if (names != null)
            {
                var embedded = (PdfDictionary)PdfReader.GetPdfObject(names.Get(PdfName.Embeddedfiles));
                if (embedded != null)
                {
                    // The name tree is read in full just to count its values.
                    Hashtable documents = new Hashtable(PdfNameTree.ReadTree(embedded).ToDictionary(p => p.Key, p => p.Value));
                    count += documents.Values.Count;
                }
            }


            //-------------------- Annotation attachments ---------------------
            int pageCount = reader.NumberOfPages;
            // Pages are numbered from 1 in the reader, so the loop runs through NumberOfPages
            // inclusive.
            for (int i = 1; i <= pageCount; i++)
            {
                var annotations = (PdfArray)PdfReader.GetPdfObject(reader.GetPageN(i).Get(PdfName.Annots));
                if (annotations == null) continue;

                foreach (var annotationRef in annotations.ArrayList)
                {
                    PdfDictionary annot = (PdfDictionary)PdfReader.GetPdfObject(annotationRef);
                    PdfName subType = (PdfName)PdfReader.GetPdfObject(annot.Get(PdfName.Subtype));
                    // Other annotation subtypes such as links or widgets are ignored.
                    if (subType.Equals(PdfName.Fileattachment))
                        count++;
                }
            }

            return count;
        }

        //-----------------------------------------------------------------
        protected DpsDocument ExpandAttachment(DpsDocument parent, PdfEntry pdfEntry, bool shouldInventoryContainer, bool isReanalyzedDoc, int resumeAtOffset = 0)
        {
            // Entries before StartAtOffset are still counted so offsets stay stable on resume;
            // with StartAtOffset 5 and CurrentOffset starting at 0, calls one to four only pulse
            // and return null, and the fifth is processed.
            if (++CurrentOffset < StartAtOffset)
            {
                OnPulse(null);
                return null;
            }

            if (shouldInventoryContainer)
                Log.Debug("[PORTFOLIO-ENTRY  Inventory]  Index:{0}", CurrentOffset);
            else
                Log.Debug("[PORTFOLIO-ENTRY  Start]  Index:{0}   Location:{1}", CurrentOffset, parent.FullPath);


            //----------- get the file's title, and UriLocator -------------
            string fileTitle = string.Empty;
            // The Unicode name UF is preferred; the plain F string is the fallback, and with
            // neither the title stays empty.
            PdfString val = (PdfString)PdfReader.GetPdfObject(pdfEntry.FileSpec.Get(PdfName.Uf));
            if (val != null)
                fileTitle = val.ToUnicodeString();
            else
            {
                val = (PdfString)PdfReader.GetPdfObject(pdfEntry.FileSpec.Get(PdfName.F));
                if (val != null)
                    fileTitle = val.ToString();
            }

            // The locator is "#" plus the entry's PdfNumber, for example "#3".
            string locator = string.Format("#{0}", pdfEntry.PdfNumber);
            // For a password-protected parent the locator becomes the password, a vertical tab,
            // then "#3", so later extraction can reopen the parent.
            if (!string.IsNullOrEmpty(parent.Password)) locator = string.Format("{0}\v{1}", parent.Password, locator);

            // This first size estimate may be replaced below by the real decoded length when the
            // bytes are read into memory.
            int size = GetSize(pdfEntry.FileEntry);


            DpsDocument entry = parent.NewCompoundDocumentEntry(fileTitle, CurrentOffset, locator, size);
            // Only the portfolio expander copies the parent's compound-child flag onto the entry.
            if (ExpanderType == Expanders.PdfPortfolioExpander)
                entry.IsCompoundChild = parent.IsCompoundChild;
            if (shouldInventoryContainer)
                entry.AppliedProcesses |= SubProcessFlags.ContainerInventory;
            entry.IsReanalyzedDoc = isReanalyzedDoc;
            DocumentExpanded(entry);

            // if we're  not doing anything to the file, or we just want to inventory the file, move on
            if (ListingSubProcesses == SubProcessFlags.None || shouldInventoryContainer) return entry;
            //------------------------

            byte[] buffer = null;
            try
            {
                // Large or disk-bound entries go to a file in a fresh temp directory; otherwise
                // the bytes stay in memory and the measured length overwrites the estimated size.
                if (ExtractionRequired(entry))
                {
                    string outputFile = Path.Combine(GenerateUniqueTemp(), GenerateUniqueFileName(fileTitle));
                    entry.TempFile = outputFile;
                    ExtractDictionaryToFile(pdfEntry.FileEntry, size, outputFile);
                }
                else
                {
                    buffer = GetBufferFromDictionary(pdfEntry.FileEntry);
                    if (buffer != null) entry.Size = buffer.Length;
                }
            }
            catch (Exception ex)
            {
                // Extraction errors are stored on the entry and logged, and processing continues,
                // so the entry still reaches sub-processing with a null buffer.
                entry.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
                Log.Error($"Extraction failed for attachment '{fileTitle}', parent '{parent.FullPath}': {ex.ToLogMessage(20)}");
            }

          
            // Progress is counted only for entries that reach this point, not for skipped or
            // inventory-only ones.
            SubProcessArchiveEntry(entry, buffer, resumeAtOffset);

            //update the Container progress
            if (parent.ContainerProgress != null)
                ((ContainerCountProgress)parent.ContainerProgress).NumDocsCompleted++;
            Log.Debug("[PORTFOLIO-ENTRY  End]  Index:{0}   Location:{1}", CurrentOffset, parent.FullPath);

            return entry;
        }

        //-----------------------------------------------------------------
        private static int GetSize(PdfDictionary fileEntry)
        {
            //------------- try to determine the size of the embedded file ------------ 
            int size = 0;
            // The F key of the EF dictionary holds the embedded file stream; when it is absent the
            // size is 0.
            PrStream stream = (PrStream)PdfReader.GetPdfObject(fileEntry.Get(PdfName.F));
            if (stream != null)
            {
                var dlnumber = stream.GetAsNumber(DataLength);
                // With a DL entry of 2048 the size is 2048 whatever the stream's Length is;
                // without DL the stream's Length is used.
                size = dlnumber?.IntValue ?? stream.Length;
            }

            return size;
        }

        //-----------------------------------------------------------------
        private void ExtractDictionaryToFile(PdfDictionary fileEntry, long entrySize, string outputFile)
        {
            try
            {
                byte[] buffer = null;

                // The read runs through RunAction with the entry size, so a hang or large entry is
                // handled by the base class's runner.
                RunAction(() =>
                {
                    buffer = GetBufferFromDictionary(fileEntry);
                }, entrySize);

                // A null buffer writes nothing, and the existence check below then raises unless a
                // file is already at that path.
                if (buffer != null)
                    File.WriteAllBytes(outputFile, buffer);

                //============ make sure the file was created ===============
                if (!File.Exists(outputFile))
                    throw new FileNotFoundException(FileNotFoundMessage);
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-file case, reaches callers as an
                // ExtractionException that carries the original as its inner exception.
                throw new ExtractionException(ex.Message, ex);
            }
           
        }
                
        //-----------------------------------------------------------------
        private static byte[] GetBufferFromDictionary(PdfDictionary fileEntry)
        {
            // GetStreamBytes returns the stream's decoded content; a missing F stream yields null
            // rather than an exception.
            var stream = (PrStream)PdfReader.GetPdfObject(fileEntry.Get(PdfName.F));
            return stream != null ? PdfReader.GetStreamBytes(stream) : null;
        }

        //------------------------------
        protected static DpsDocument DpsDocFromPdfAttachment(DpsDocument parent, string pdfFileName, int currentOffset, string uriLocator)
        {
            // The size is passed as 0, so callers needing a size must set it themselves.
            return parent.NewCompoundDocumentEntry(pdfFileName, currentOffset, uriLocator, 0);
        }
    }
}
