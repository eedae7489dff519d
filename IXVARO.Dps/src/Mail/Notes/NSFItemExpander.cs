/*
 * Expands a Notes document's file attachments into child attachment documents, and later extracts
 * one attachment again from a navigator locator. ExpandNote takes one of two paths: DXL, where
 * attachment bytes are base64-decoded from the note's XML file nodes, or the Notes API, where each
 * attachment is first extracted to a temp file. Both paths increment CurrentOffset per attachment,
 * and API items get a locator of "api:" plus that offset, so ExtractFile can tell which path to
 * replay. ProcessFileAttachment then runs the enabled sub-processes on the in-memory buffer or on
 * the working file. The base class's buffer-based entry points are rejected, so input has to
 * arrive as a NoteWrapper.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Domino;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Mail.Notes
{
    public class NsfItemExpander : NsfExpanderBase
    {
        private const string AttachmentExtractionError = "Attachment ({0}) could not be extracted from this message.";
        private const string ApiAttachmentLocatorPrefix = "api:";
        public override Expanders ExpanderType { get { return Expanders.NsfItemExpander; } }

        public NsfItemExpander() : this(null) { }

        public NsfItemExpander(ExpanderBase parentLister) : base(parentLister)
        {
            // Code here checks SupportsBufferedInput before handing over a buffer, so false makes
            // such callers write a file first.
            SupportsStartAtOffset = false;
            SupportsBufferedInput = false;
        }

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // Notes input can only come through ExpandNote with a NoteWrapper, not as raw bytes.
            throw new NotSupportedException("NsfItemLister only accepts type Domino.NotesDocument.");
        }

        /// <summary>
        /// Expands the NotesMessage into it's separate attachments and listed as file attachments.
        /// </summary>
        internal void ExpandNote(DpsEmail parentDoc, NoteWrapper nw)
        {
            try
            {
                // The Expand flag is set before any work, so it stays set even when expansion
                // fails; the failure is stored on the parent instead of being thrown.
                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

                if (CanUseDxlForAttachments(nw))
                {
                    ExpandNoteUsingDxl(parentDoc, nw);
                }
                else
                {
                    ExpandNoteUsingApi(parentDoc, nw);
                }

            }
            catch (Exception ex)
            {
                parentDoc.Exceptions.Add(new ListingException(Expanders.NsfExpander, ex.Message, ex));
            }

        }

        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            throw new NotSupportedException("Notes only supports extraction via NotesDocument object");
        }

        internal void ExtractFile(NoteWrapper nw, UriNavigator navigator)
        {
            // A cancelled run returns before any temp file is created.
            if (Cancelled) { return; }
            string tempFile = string.Empty;
            try
            {
                byte[] deflated = null;
                string locator = navigator.CurrentPoint.Locator;
                bool dxlLocator = true;
                if (locator.StartsWith(ApiAttachmentLocatorPrefix))
                {
                    dxlLocator = false;
                    // Strips the prefix so the rest parses as a number, e.g. "api:4" becomes "4".
                    locator = locator.Replace(ApiAttachmentLocatorPrefix, "");
                }

                // Both locator forms hold a 1-based position, and a non-numeric value throws here.
                int currentOffset = Convert.ToInt32(locator);
                if (dxlLocator)
                {
                    string xpath = "//dxl:file";
                    // Offset 3 selects the third DXL file node; if no node comes back, an
                    // InvalidOperationException is thrown.
                    XmlNode nd = nw.QueryDxl(xpath)[currentOffset - 1];
                    if (nd == null)
                    {
                        throw new InvalidOperationException("Unable to locate corresponding file node.");
                    }
                    deflated = DeflateAttachment(nd, nw);
                    DateTime created;
                    DateTime modified;
                    NoteWrapper.GetDatesFromAttachmentNode(nd, out created, out modified);
                    navigator.CurrentPoint.Created = created;
                    navigator.CurrentPoint.LastMod = modified;
                    navigator.CurrentPoint.DateSource = DocDateSource.MapiProperties;
                }

                else
                {
                    // API locators are a 1-based position in the attachment formula names, e.g.
                    // "api:2" picks the second name.
                    var attName = nw.AttachmentFormulaNames.Skip(currentOffset - 1).FirstOrDefault();
                    NotesEmbeddedObject att = nw.Note.GetAttachment(attName);

                    tempFile = Path.Combine(TempDirectory,
                        ExpanderBase.GenerateUniqueFileName(navigator.CurrentPoint.CompositeName));

                    att.ExtractFile(tempFile);
                }

                // At the final navigator point the bytes become the output: the decoded buffer is
                // written out, or the temp file is moved.
                if (navigator.IsEndPoint)
                {
                    if (deflated != null)
                    {
                        PutBuffer(navigator.OutputFile, deflated);
                    }
                    else if (!string.IsNullOrWhiteSpace(tempFile))
                    {
                        tempFile.Move(navigator.OutputFile);
                        // Clearing the path stops the finally block from deleting the file that
                        // was just moved to the output.
                        tempFile = null;
                    }
                }

                else
                {
                    // Not at the end: the navigator moves to the next point and a sub-expander for
                    // that provider continues. It gets the decoded buffer if it accepts one,
                    // otherwise the API temp file, otherwise a fresh temp file written from the
                    // buffer.
                    navigator.CurrentPointIndex++;
                    var lister = CreateSubExpander(navigator.CurrentPoint.Provider, false);
                    if (lister.SupportsBufferedInput && deflated != null)
                    {
                        lister.ExtractFile(navigator.PreviousPoint.CompositeName, deflated, navigator);
                    }
                    else if (File.Exists(tempFile))
                    {
                        navigator.CurrentPoint.TempFile = tempFile;
                        lister.ExtractFile(tempFile, null, navigator);
                    }
                    else
                    {
                        tempFile = Path.Combine(TempDirectory,
                        ExpanderBase.GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));

                        PutBuffer(tempFile, deflated);
                        navigator.CurrentPoint.TempFile = tempFile;
                        lister.ExtractFile(tempFile, null, navigator);
                    }

                    VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(lister);
                }
            }
            finally
            {
                // Any temp file still held here is deleted once the sub-expander has finished with
                // it.
                if (!string.IsNullOrEmpty(tempFile) && File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }


        }

        private void ExpandNoteUsingDxl(DpsEmail parentDoc, NoteWrapper nw)
        {
            foreach (XmlNode nd in nw.AttachmentNodes)
            {
                var name = "<Unknown>";
                try
                {
                    DateTime created;
                    DateTime modified;
                    // The offset is consumed before the name and dates are read, so an attachment
                    // that later fails still uses up its number.
                    CurrentOffset++;
                    name = NoteWrapper.FileNameFromAttachmentNode(nd);
                    NoteWrapper.GetDatesFromAttachmentNode(nd, out created, out modified);
                    var doc = parentDoc.NewFileAttachment(CurrentOffset, name, 0, created, modified);

                    byte[] buffer = null;
                    // If decoding fails, the error is stored on the attachment document and the
                    // buffer stays null; the attachment is still listed with size 0.
                    TryDeflateAttachment(doc, nd, nw, out buffer);
                    var hasContent = !buffer.IsNullOrEmpty();
                    if (hasContent) { doc.Size = buffer.Length; }

                    // Listing happens before the sub-process check, so attachments appear even
                    // when no further processing is configured.
                    DocumentExpanded(doc);

                    // Do not continue unless any sub-processes are applied
                    if (ListingSubProcesses == SubProcessFlags.None) { continue; }

                    // Without decoded bytes there is nothing to hash, identify or expand.
                    if (hasContent)
                    {
                        ProcessFileAttachment(doc, buffer);
                    }
                }
                catch (Exception ex)
                {
                    // Each attachment's failure is recorded on the parent with its name
                    // ("<Unknown>" if the name lookup failed), and the loop moves on.
                    var msg = string.Format("Unable to extract ({0}) Reason: {1}", name, ex.Message);
                    parentDoc.Exceptions.Add(new ListingException(Expanders.NsfExpander, msg, ex));
                }

            }
        }

        private void ExpandNoteUsingApi(DpsEmail parentDoc, NoteWrapper nw)
        {
            foreach (var attName in nw.AttachmentFormulaNames)
            {

                // Notes attachment extraction doesn't support Buffers and:
                // "For efficiency when extracting large attached files, use the ExtractFile method instead
                string fileName = Path.Combine(TempDirectory, ExpanderBase.GenerateUniqueFileName(attName));
                // The temp path is built before the try block so the finally block can always
                // delete it.
                try
                {
                    CurrentOffset++;
                    var att = nw.Note.GetAttachment(attName);
                    // Embedded objects that are not file attachments are skipped, but they have
                    // already consumed an offset.
                    if (!this.IsValidAttachment(att)) { continue; }

                    // For example offset 5 gives locator "api:5", which ExtractFile later strips
                    // and parses.
                    var name = string.Format("{0}{1}", ApiAttachmentLocatorPrefix, CurrentOffset);
                    att.ExtractFile(fileName);

                    if (!File.Exists(fileName))
                    {
                        throw new FileNotFoundException(string.Format("Extracted attachment ({0}) not found.", attName));
                    }

                    var doc = parentDoc.NewFileAttachment(
                          embedOffset: CurrentOffset,
                          locator: name,
                          fileTitle: attName,
                          size: att.FileSize);

                    // Set temp file to skip staging to temp, we've already extracted the file.
                    doc.TempFile = fileName;

                    // Add file item ahead of processing.
                    DocumentExpanded(doc);

                    // Do not continue unless any sub-processes are applied
                    if (ListingSubProcesses == SubProcessFlags.None) { continue; }

                    // Files up to MaxBuffer, judged by the API-reported size, are read into memory
                    // and resized to the real byte count. Larger files keep a null buffer and are
                    // processed from the working file.
                    byte[] buffer = null;
                    if (doc.Size <= MaxBuffer)
                    {
                        buffer = File.ReadAllBytes(doc.WorkingFile);
                        doc.Size = buffer.Length;
                    }
                    else
                    {
                        doc.Size = new FileInfo(doc.WorkingFile).Length;
                        doc.TempFile = fileName;

                    }

                    // Process the file, include decryption
                    ProcessFileAttachment(doc, buffer);
                }
                catch (Exception ex)
                {
                    // Error text passes through NormalizeExtractFileError, so the
                    // object-store-disabled case always reads the same.
                    var msg = string.Format("Unable to extract ({0}) Reason: {1}", attName, this.NormalizeExtractFileError(ex.Message));
                    parentDoc.Exceptions.Add(new ListingException(Expanders.NsfExpander, msg, ex));
                }
                finally
                {
                    // The temp file is deleted on success, failure and continue alike, so it only
                    // lives for one loop pass.
                    if (File.Exists(fileName)) { File.Delete(fileName); }
                }

            }
        }

        /// <summary>
        /// Decrypts, identified the file and expands an attachment
        /// </summary>
        private void ProcessFileAttachment(DpsDocument doc, byte[] buffer)
        {
            // buffer can exist on large attachments for 
            // methods that don't support file paths.
            // Some providers will attempt to extract the file anyway
            // based on context.
            if (buffer == null && !File.Exists(doc.WorkingFile))
            {
                // No buffer and no working file means there is no content for any sub-process.
                return;
            }


            if (ListingSubProcesses.HasFlag(SubProcessFlags.Hash))
            {
                // Hashing needs both the Hash flag and the email-attachment hashing setting.
                if (HashEmailAttachments)
                {
                    HashDocument(doc, buffer);
                }
            }

            // Identify
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Identify))
            {
                IdentifyFiletype(doc, buffer);
            }

            // Extract metadata
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Meta))
            {
                ExtractMetadata(doc, buffer);

                // When metadata shows encryption, the buffer is decrypted and metadata is read
                // again from the decrypted content.
                if (doc.IsEncrypted == true)
                {
                    Decrypt(doc, ref buffer, true);
                    ExtractMetadata(doc, buffer);
                }

            }
            else if (IsEncrypted(doc, buffer))
            {
                // Without metadata extraction, encryption is still checked so that the later
                // content and expansion steps see decrypted data.
                Decrypt(doc, ref buffer, true);

            }

            // Staging happens after decryption and before content extraction and expansion.
            StageContainerForCaching(doc, buffer);

            // Extract content
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Content) && IsEligibleForContentExtraction(doc, buffer))
            {
                ExtractContent(doc, buffer, false);


            }

            // Expand
            if (IsExpandable(doc, buffer))
            {

                var expander = CreateSubExpander(doc);

                // Can't pass a null buffer, create a temp file if one doesn't exist for a large attachment.
                if (!expander.SupportsBufferedInput && buffer != null)
                {
                    // A sub-expander without buffered input gets the bytes written out through
                    // PutBuffer and receives a null buffer.
                    PutBuffer(doc, buffer);
                    buffer = null;
                }

                // Continue the container expansion process 
                expander.ExpandAll(doc, buffer);
                VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(expander);
            }

        }

        public static bool TryDeflateAttachment(DpsDocument doc, XmlNode nd, NoteWrapper nw, out byte[] buffer)
        {
            var deflated = false;
            buffer = null;
            try
            {
                // An empty content node yields a null buffer but still returns true, so callers
                // check the buffer rather than the result.
                buffer = DeflateAttachment(nd, nw);
                deflated = true;
            }
            catch (BufferAccessException ex)
            {
                doc.Exceptions.Add(new ListingException(Expanders.NsfExpander, ex.Message, ex));
            }
            catch (Exception ex)
            {
                doc.Exceptions.Add(new ListingException(Expanders.NsfExpander, ex.Message, ex));
            }

            return deflated;
        }

        public static byte[] DeflateAttachment(XmlNode nd, NoteWrapper nw)
        {
            try
            {
                // Content arrives as base64 text from the node; a missing or empty value returns
                // null instead of an empty array.
                var base64 = nw.ContentFromAttachmentNode(nd);
                if (!string.IsNullOrEmpty(base64))
                {
                    return Convert.FromBase64String(base64);
                }

                return null;
            }
            catch (Exception ex)
            {
                // Lookup failures and bad base64 both surface as BufferAccessException, with the
                // original error kept as the inner exception.
                throw new BufferAccessException("Exception occurred retrieving attachment data/buffer.", ex);
            }

        }
    }
}
