using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using System;
using System.IO;
using Independentsoft.Msg;
using System.Collections.Generic;
using IXVARO.Dps.Mail.Mime;
using Aspose.Email.Mapi;
using VELMELIA.Logging;
using System.Linq;

namespace IXVARO.Dps.Mail.Outlook
{
    public class PstNetPstItemExpander : PstItemExpander
    {
        public PstNetPstItemExpander() : this(null)
        { }

        public PstNetPstItemExpander(ExpanderBase parentLister)
            : base(parentLister)
        { }

        public override void ExpandAll(DpsDocument parentDoc, Byte[] parentBuffer)
        {
            throw new NotSupportedException("PstItem only accepts type IndependentSoft.Message.");
        }

        public override void ExtractFile(string parentFilePath, Byte[] parentBuffer, UriNavigator navigator)
        {
            // A buffer, when given, takes precedence over the file path.
            Message parentMessage;
            if (parentBuffer != null)
            {
                // The stream is disposed once the message is built, so the constructor must read
                // everything it needs up front.
                using (var memoryStream = new MemoryStream(parentBuffer))
                {
                    parentMessage = new Message(memoryStream);
                }
            }
            else
            {
                parentMessage = new Message(parentFilePath);
            }

            ExtractFile(parentMessage, navigator);
        }

        internal static void SaveAttachment(Attachment att, string fileName)
        {
            // Order matters: embedded messages and OLE storage are checked before falling back to
            // the raw attachment data.
            if (PstNetPstUtil.IsEmbeddedMessage(att))
            {
                using (var stream = new MemoryStream())
                {
                    // The embedded message is rewritten through Aspose so the output is a
                    // standalone .msg file rather than raw attachment bytes.
                    att.EmbeddedMessage.Save(stream);
                    // The stream is rewound after saving so loading starts from the
                    // beginning of the saved message.
                    stream.Position = 0;
                    var msg = MapiMessage.Load(stream);
                    msg.Save(fileName);
                }
            }
            else if (att.Method == AttachmentMethod.OleStorage)
            {
                // The native CAD file must be extracted from the ole storage
                using (var fs = File.OpenWrite(fileName))
                {
                    OleAttachmentUtil.ExtractOleAttachment(att.DataObjectStorage, att.DataObject, fs);
                }
            }
            else if ((att.FileName ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                // Embedded link in html body or rtfCompressed
                using (var stream = new MemoryStream(att.Data))
                {
                    Compound.EmbeddedFile file;
                    // If the OleData.mso container cannot be unpacked, the attachment is saved
                    // as-is rather than failing.
                    if (FormatHelpers.OleDataMso.TryConvert(stream, out file))
                    {
                        File.WriteAllBytes(fileName, file.Data);
                    }
                    else
                    {
                        att.Save(fileName, true);
                    }
                }
            }
            else
            {
                // Data is null when the message carries no bytes for this attachment; fail
                // explicitly instead of writing an empty file.
                if (att.Data == null)
                {
                    throw new FileNotFoundException("The data for the attachment is missing in the message.");
                }
                att.Save(fileName, true);
            }
        }


        internal void ExtractFile(Message parentMessage, UriNavigator navigator, bool checkSecurity = true)
        {
            // Cancellation is checked on entry, so each nested level stops before doing any work.
            if (Cancelled) return;

            if (checkSecurity)
            {
                ISoftMime.PreprocessSmime(parentMessage, false);
            }

            // The locator is a 1-based attachment position, so "1" selects Attachments[0]; a
            // non-numeric locator throws here and a zero or out-of-range value fails on the
            // indexer below.
            int pstIndex = Convert.ToInt32(navigator.CurrentPoint.Locator);

            Attachment att = parentMessage.Attachments[pstIndex - 1];

            // At the end point the attachment itself is the requested file; its MAPI dates are
            // copied onto the point before saving.
            if (navigator.IsEndPoint)
            {
                navigator.CurrentPoint.Created = att.CreationTime;
                navigator.CurrentPoint.LastMod = att.LastModificationTime;
                navigator.CurrentPoint.DateSource = DocDateSource.MapiProperties;

                SaveAttachment(att, navigator.OutputFile);
            }
            else
            {
                // Advance the navigator before recursing so the nested expander reads its own
                // locator from the next point, while PreviousPoint still names this attachment.
                navigator.CurrentPointIndex++;

                if (PstNetPstUtil.IsEmbeddedMessage(att))
                {
                    // Special handling for sub-messages
                    var expander = new PstNetPstItemExpander(this);
                    // Nested messages are checked for S/MIME again because each embedded message
                    // can carry its own signature.
                    expander.ExtractFile(att.EmbeddedMessage, navigator, checkSecurity: true);
                }
                else
                {
                    // It is a binary attachment so we need to make the sub-expanders using its buffer if supported (i.e. non-package)
                    var subExpander = CreateSubExpander(navigator.CurrentPoint.Provider, false);

                    if (subExpander.ExpanderType == Expanders.PstItemExpander)
                    {
                        (subExpander as PstNetPstItemExpander).ExtractFile(navigator.PreviousPoint.CompositeName, PstNetPstUtil.DeflateAttachment(att), navigator);
                    }
                    else if (subExpander.SupportsBufferedInput)
                    {
                        // Buffered expanders get the decompressed attachment bytes directly,
                        // avoiding a temporary file.
                        subExpander.ExtractFile(navigator.PreviousPoint.CompositeName, PstNetPstUtil.DeflateAttachment(att), navigator);
                    }
                    else
                    {
                        // Save the attachment to a temp directory and do file based expansion
                        string attachmentFile = Path.Combine(TempDirectory, GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                        SaveAttachment(att, attachmentFile);

                        // The temp file is recorded on the navigator point so its owner can clean
                        // it up after extraction.
                        navigator.CurrentPoint.TempFile = attachmentFile;
                        subExpander.ExtractFile(attachmentFile, null, navigator);
                    }

                    // Sub-expanders are created per attachment and disposed here, including on the
                    // buffered path.
                    GCHelper.DisposeIfDisposable(subExpander);
                }
            }
        }

        /// <summary>
        /// Lists the contents from the given IndependentSoft.Message object to this DpsDocument
        /// </summary>
        /// <param name="parentDoc"></param>
        /// <param name="message"></param>
        internal void ListContents(DpsEmail parentDoc, Message message)
        {
            try
            {
                // The expand flag is set before expansion starts, so it stays set even if
                // expansion throws.
                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
                ExpandMessage(parentDoc, message);
            }
            catch (Exception ex)
            {
                // Listing failures are recorded on the parent document instead of thrown, so one
                // bad message does not stop the rest of the listing.
                parentDoc.Exceptions.Add(new ListingException(Expanders.PstItemExpander, ex.Message, ex));
            }
        }

        private void ExpandMessage(DpsEmail parentDoc, Message parentMessage)
        {
            // Load image attachment names used in HTML referenced by src (could be used by this message and its attachments)
            List<string> htmlInlineImageAttachments = MailUtil.LoadImageSourcesFromHtml(parentMessage.BodyHtmlText);

            for (int i = 0; i < parentMessage.Attachments.Count; i++)
            {
                var att = parentMessage.Attachments[i];

                if (Cancelled) return;

                // The offset is advanced for every attachment, including those skipped as inline
                // images, so offsets stay aligned with attachment positions across the whole
                // listing.
                CurrentOffset++;

                // Valid if it is not (a physical attachment being shown in the body), (jpg/gif/png are commonly used with HTML containers)
                if (PstNetPstUtil.IsValidFileAttachment(parentMessage, this, att, htmlInlineImageAttachments))
                {
                    if (PstNetPstUtil.IsEmbeddedMessage(att))
                    {
                        // In mail dps we ignore the Independency message's DATE fields for the sub messages because this value might cause ordering problems if it is accessed generally or externally
                        Message msg = att.EmbeddedMessage;
                        DpsEmail expandedSub = parentDoc.NewEmbeddedMessageAttachment(MailUtil.FileTitleFromSubject(msg.Subject, "msg"), CurrentOffset,
                                                                                      att.EmbeddedMessageSize(), msg.EntryId.ToHexString());

                        if (ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk) { SaveIndependentsoftMessageToDisk(msg, expandedSub); }

                        expandedSub.AppliedProcesses |= SubProcessFlags.Expand;
                        DocumentExpanded(expandedSub);

                        // Do email based expansions
                        PstNetPstUtil.SubProcessMessage(expandedSub, this, msg);

                        // Do recursive expansion
                        if (msg.Attachments.Count > 0)
                        {
                            // A fresh expander is used for the nested message so its offsets and
                            // state stay separate from this one.
                            ExpanderBase aSubExpander = base.CreateSubExpander(expandedSub, null);
                            (aSubExpander as PstNetPstItemExpander).ListContents(expandedSub, msg);
                            GCHelper.DisposeIfDisposable(aSubExpander);
                        }
                    }
                    else  // its a file so try high speed bytes read -  uses lzxcompress not supported in IndependentSoft
                    {
                        string fileName = PstNetPstUtil.GetAttachmentName(att, i);

                        DpsDocument expandedSub = parentDoc.NewFileAttachment(CurrentOffset, fileName, att.Size, att.CreationTime, att.LastModificationTime);
                        DocumentExpanded(expandedSub);

                        // Attachment bytes are only decompressed when some listing sub-process
                        // will use them.
                        if (ListingSubProcesses != 0)
                        {
                            byte[] buffer = null;
                            PstNetPstUtil.TryDeflateAttachment(expandedSub, att, out buffer);

                            // A failed or empty deflate leaves the reported size and skips
                            // sub-processing, so the document is still listed with its header
                            // data.
                            bool hasValidBuffer = !buffer.IsNullOrEmpty();
                            if (hasValidBuffer)
                            {
                                // CAD Driver Licenses such as .dvd and .dvp do not have size properties for the container
                                expandedSub.Size = buffer.Length;
                            }
                            if (hasValidBuffer)
                            {
                                ProcessFileAttachment(parentDoc, expandedSub, buffer);
                            }

                        }
                    }
                }
            }
        }
    }
}
