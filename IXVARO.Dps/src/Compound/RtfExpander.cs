/*
 * Finds OLE objects embedded in RTF documents and lists or extracts the files inside them. The RTF
 * token stream is scanned for "object" control words; each one increments a one-based counter that
 * serves both as the child's locator in ExpandAll and as the search key in ExtractFile, so both
 * walks must count objects the same way. For each object the objclass text and the objdata bytes
 * are read, turned into a compound file, and handed to BiffExpander to pull out the embedded file.
 * ExpandAll records errors on the parent document, while ExtractFile throws when the requested
 * object cannot be produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.Dps.FormatHelpers;
using Independentsoft.IO.StructuredStorage;
using VELMELIA.GenUtils.Windows;
using VELMELIA.GenUtils.Util;


namespace IXVARO.Dps.Compound
{
    /// <summary>
    /// Overrides the base expander for RTF parents; the base class supplies shared state such as
    /// CurrentOffset and TempDirectory.
    /// </summary>
    public class RtfExpander : CompoundExpanderBase
    {
        //-----------------------------------------------------------------
        public override Expanders ExpanderType =>  Expanders.RtfExpander;
        
        //-----------------------------------------------------------------
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // Both the compound-expansion setting and the IsCompound check can end the call early,
            // and only the latter runs after the Expand flag is set.
            if (!ExpandCompoundDocuments) return;

            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

            //  RTF files without embedded content shouldn't even be scheduled for compound expansion
            //  but they were for some reason, so we're just going to check here again

            if (!parentDoc.IsCompound) return;

            try
            {
                // Counts every object control word, including ones later skipped for lacking a
                // class or data, so numbering matches ExtractFile.
                int counter = 0;
                using (StreamReader reader = new StreamReader(FileExtensions.OpenRead(parentDoc.WorkingFile, parentBuffer, 8096)))
                {
                    RtfReader rtfReader = new RtfReader(reader);
                    IEnumerator<RtfObject> objects = rtfReader.Read().GetEnumerator();
                    while (objects.MoveNext())
                    {
                        if (Cancelled) break;

                        byte[] objData = null;
                        string className = "";
                        // Class name and data are reset for each token, so ExpandObject can only
                        // fire in the same step as the object token that found them.
                        if(objects.Current.Text == "object")
                        {
                            ++counter;
                            if (RtfReader.MoveToNextControlWord(objects, "objclass"))
                            {
                                className = RtfReader.GetNextText(objects);
                                if (RtfReader.MoveToNextControlWord(objects, "objdata"))
                                {
                                    // A bad objdata payload is recorded on the parent and the scan
                                    // moves on to the next object.
                                    try { objData = RtfReader.GetNextTextAsByteArray(objects); }
                                    catch (Exception ex)
                                        {
                                        parentDoc.Exceptions.Add(new ListingException(Expanders.RtfExpander, "Unable to extract embedded objects from document", ex));
                                        objData = null;
                                    }
                                }
                            }


                        }

                        // Objects without a class name or with unreadable data are skipped
                        // silently, but their number is still used up.
                        if(!string.IsNullOrEmpty(className) && objData != null)
                            ExpandObject(parentDoc, objData, counter, className);
                    }
                }
            }

            catch(Exception ex)
            {
                // Any other failure, such as an unreadable stream, ends the scan and is recorded
                // once with the generic expand message.
                parentDoc.Exceptions.Add(new ListingException(Expanders.RtfExpander, ExpandErrorMessage, ex));
            }
        }

        //-----------------------------------------------------------------
        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            // The locator is the one-based object number written by ExpandObject, for example "3"
            // for the third object control word.
            int pageNumber =  int.Parse(navigator.CurrentPoint.Locator);
            
            EmbeddedFile file = null;
            using (StreamReader reader = new StreamReader(FileExtensions.OpenRead(parentFileName, parentBuffer, 8096)))
            {
                int counter = 0;
                RtfReader rtfReader = new RtfReader(reader);
                IEnumerator<RtfObject> objects = rtfReader.Read().GetEnumerator();
                while (objects.MoveNext())
                {
                    if (Cancelled) break;

                    byte[] objData = null;
                    string className = "";
                    if (objects.Current.Text == "object")
                    {
                        // The counter advances only on object tokens, so the target is the
                        // pageNumber-th object in document order.
                        if(++counter == pageNumber)
                        {
                            if (RtfReader.MoveToNextControlWord(objects, "objclass"))
                            {
                                className = RtfReader.GetNextText(objects);
                                if (RtfReader.MoveToNextControlWord(objects, "objdata"))
                                {
                                    objData = RtfReader.GetNextTextAsByteArray(objects);
                                }
                            }

                            // If the target object lacks a class or data, the loop keeps going,
                            // but the counter has already passed the target, so the file stays
                            // null and the method throws below.
                            if (!string.IsNullOrEmpty(className) && objData != null)
                            {
                                // A target that was found but cannot be decoded throws at once
                                // instead of reaching the not-found branch.
                                if(!TryExtractObject(objData, className, out file))
                                    throw new InvalidOperationException("Unable to extract embedded document.");

                                break;
                            }
                        }                        
                    }


                }
            }

            //=========== did we find the file we were looking for? =======
            if(file != null)
            {
                if (navigator.IsEndPoint)
                {
                    // At the end of the path the data goes straight to the requested output file,
                    // followed by a possible unhide step for Excel workbooks.
                    File.WriteAllBytes(navigator.OutputFile, file.Data);
                    UnHideExcelWorkbookIfRequired(navigator.OutputFile, false);
                    return; // We're done...
                }

                // As in the PDF expander, the index moves forward before the sub-expander is
                // chosen from the next point's provider.
                navigator.CurrentPointIndex++;
                var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);

                // Small data goes to the next expander as an in-memory buffer when it accepts one;
                // otherwise it is written to a temp file named from the current entry.
                if (!ExtractionRequired(file.Data.Length) && subExpander.SupportsBufferedInput)
                    subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, file.Data, navigator);
                else
                {
                    string outputFile = GenerateUniqueFileName(navigator.PreviousPoint.CompositeName);
                    string tempFile = Path.Combine(TempDirectory, outputFile);
                    File.WriteAllBytes(tempFile, file.Data);
                    navigator.CurrentPoint.TempFile = tempFile;
                    subExpander.ExtractFile(tempFile, null, navigator);
                }


                GCHelper.DisposeIfDisposable(subExpander);
            }
            else
                throw new ExtractionException($@"Failed to extract compound (Biff) file from ({parentFileName}) using path: {navigator.CurrentPoint.Locator}");
        }
        
        //-----------------------------------------------------------------
        CompoundFile CompoundFileFromObjData(byte[] objData)
        {
            CompoundFile cmp;
            try
            {
                // The objdata bytes first go through ExtractObjectData; only the result is tested
                // and wrapped.
                objData = RtfReader.ExtractObjectData(objData);
                // Data that is already a structured-storage image is parsed as-is.
                if(OleHelper.IsStructuredStorage(objData))
                {                        
                    using (var stream = new MemoryStream(objData))
                        cmp = new CompoundFile(stream);
                }
                else
                {
                    // Other payloads are wrapped in a new compound file as a single stream with a
                    // 4-byte length prefix in the machine's byte order; a 1000-byte payload
                    // becomes 1004 bytes beginning E8 03 00 00 on x86 and x64.
                    byte[] lengthBytes = BitConverter.GetBytes(objData.Length);

                    var buffer = new byte[objData.Length + 4];
                    Buffer.BlockCopy(objData, 0, buffer, 4, objData.Length);
                    Buffer.BlockCopy(lengthBytes, 0, buffer, 0, 4);

                    cmp = new CompoundFile();
                    // The stream name starts with the 0x01 control character, written as the \x1
                    // escape.
                    cmp.Root.DirectoryEntries.Add(new Independentsoft.IO.StructuredStorage.Stream("\x1OLE10NATIVE", buffer));
                }
            }
            catch
            {
                // Any parse or wrap failure yields null, which TryExtractObject treats as "not
                // extractable".
                cmp = null;
            }

            return cmp;
        }

        //-----------------------------------------------------------------
        private void ExpandObject(DpsDocument parentDoc, byte[] objData, int objectNumber, string className)
        {
            EmbeddedFile file;
            if (TryExtractObject(objData, className, out file))
            {
                string tempDir = "";
                string uriLocator = objectNumber.ToString();
                // The offset is incremented only for objects that extracted, while the locator
                // keeps the RTF object number, so the two can differ when earlier objects failed.
                DpsDocument doc = parentDoc.NewCompoundDocumentEntry(file.FileTitle, ++CurrentOffset, uriLocator, file.Data.Length);
                ImproveFileTitleIfPossible(doc, file.Data);

                // With no sub-processes requested, the data stays in memory and is never written
                // to disk.
                if(ListingSubProcesses != SubProcessFlags.None)
                    if (ExtractionRequired(doc))
                    {
                        //-------------- the files are to be scanned in place, let's extract them --------------
                        if (string.IsNullOrEmpty(tempDir)) tempDir = GenerateUniqueTemp();
                        string outputFile = Path.Combine(tempDir, GenerateUniqueFileName(file.FileTitle));
                        File.WriteAllBytes(outputFile, file.Data);
                        doc.TempFile = outputFile;
                        // After writing the temp file, the buffer is cleared so the entry is
                        // passed on with its TempFile and no in-memory copy.
                        file.Data = null;
                    }

                DocumentExpanded(doc);
                SubProcessArchiveEntry(doc, file.Data);
            }
        }

        //-----------------------------------------------------------------
        private bool TryExtractObject(byte[] objData, string className, out EmbeddedFile embed)
        {
            // The out value is always assigned, even on failure, but callers should only use it
            // when true is returned.
            embed = new EmbeddedFile();

            try
            {
                CompoundFile cmp = CompoundFileFromObjData(objData);
                if (cmp == null) return false;
                
                // The program id from the storage's CompObj stream wins; the RTF objclass text is
                // only the fallback.
                var progId = OleHelper.GetProgIdFromCompObj(cmp.Root.DirectoryEntries);
                if (String.IsNullOrEmpty(progId))
                    progId = className;
                
                var embedMethod = DetectEmbeddingMethod(cmp.Root.DirectoryEntries, progId);
                // Extraction runs only when an embedding method was detected; exceptions anywhere
                // here become a false result.
                return (embedMethod != EmbeddingMethods.None) && BiffExpander.TryExtractFromStorage(cmp.Root.DirectoryEntries, out embed, embedMethod, progId);
            }
            catch { return false; }
        }
    }
}
