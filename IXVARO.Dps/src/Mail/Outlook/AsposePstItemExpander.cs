/*
 * Expands an Outlook MAPI message into its attachments in two ways: listing every attachment as a
 * child document, or extracting one attachment picked by a navigator path. Listing goes from
 * ListContents to ExpandMessage, which walks the attachments, advances the shared CurrentOffset,
 * and lists each embedded message recursively with a child expander. Extraction loads the message
 * from a buffer or a path, picks an attachment by the navigator's locator, then either saves it or
 * passes it, advancing the navigator first, to a nested expander for deeper content. The static
 * constructor applies the Aspose license once, before the type is first used.
 */
using Aspose.Email.Mapi;
using IXVARO.Dps.Compound;
using IXVARO.Dps.FormatHelpers;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Util;
using System;
using System.IO;

namespace IXVARO.Dps.Mail.Outlook
{
    ///<summary>An Implementation of PstItemExpander that utilizes Aspose.Email</summary>
    public class AsposePstItemExpander : PstItemExpander
    {
        /// <summary>
        /// The license stream is disposed right after SetLicense, so the license must be fully read
        /// during that call.
        /// </summary>
        static AsposePstItemExpander()
        {
            using (System.IO.Stream s = Util.GetAsposeLicenseStream())
            {
                var LicenceInstance = new Aspose.Email.License();
                LicenceInstance.SetLicense(s);
            }
        }
        /// <summary>
        /// Passing null means this expander has no parent expander.
        /// </summary>
        public AsposePstItemExpander() : base(null) { }
        public AsposePstItemExpander(ExpanderBase parentLister) : base(parentLister) { }

        /// <summary>
        /// Tries the attachment kinds in a fixed order: embedded message, by-value bytes, OLE
        /// object, an attachment named OleData.mso, then a generic save. attachNum is used only to
        /// resolve the name for the OleData.mso check.
        /// </summary>
        public static void SaveAttachment(MapiAttachment attachment, string fileName, int attachNum)
        {
            MapiMessage embeddedMessage;
            if ((embeddedMessage = AsposePstUtil.GetEmbeddedMessage(attachment)) != null)
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    embeddedMessage.Save(buffer);
                    // Rewinds the stream after Save; otherwise Load would start reading at the end
                    // of the written data.
                    buffer.Position = 0;
                    MapiMessage.Load(buffer).Save(fileName);
                }
            }
            else if (AsposePstUtil.IsAttachByValue(attachment))
            {
                File.WriteAllBytes(fileName, attachment.BinaryData);
            }
            else if (AsposePstUtil.IsOleAttachment(attachment))
            {
                using (FileStream writer = File.OpenWrite(fileName))
                {
                    // The OLE payload comes from the PR_ATTACH_DATA_OBJ property and is written
                    // straight into the output file stream.
                    OleAttachmentUtil.ExtractOleAttachment(null, attachment.GetPropertyBytes(MapiPropertyTag.PR_ATTACH_DATA_OBJ), writer);
                }
            }
            else if ((AsposePstUtil.GetAttachmentName(attachment, attachNum) ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                using (MemoryStream oleDataMso = new MemoryStream(attachment.ObjectData.Data))
                {
                    EmbeddedFile streamContents;
                    // If the OleData.mso payload cannot be converted, the method falls through to
                    // a plain attachment Save.
                    if (OleDataMso.TryConvert(oleDataMso, out streamContents)) 
                    {
                        File.WriteAllBytes(fileName, streamContents.Data); 
                        return; 
                    }
                    attachment.Save(fileName);
                }
            }
            else if (attachment.ObjectData == null)
            {
                // Reached only when no earlier branch matched and the attachment has no object
                // data at all.
                throw new FileNotFoundException("The data for the attachment is missing in the message.");
            }
            else
            {
                attachment.Save(fileName);
            }
        }
        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // Plain document input is rejected; callers must use ExtractFile or ListContents,
            // which work on MAPI messages.
            throw new NotSupportedException("PstItem only accepts type Aspose.Email.Outlook.MapiMessage.");
        }
        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            MapiMessage message;
            // A non-null buffer takes precedence, and parentFilePath is then ignored.
            if (parentBuffer != null)
            {
                using (MemoryStream mem = new MemoryStream(parentBuffer))
                    message = MapiMessage.Load(mem);
            }
            else
                message = MapiMessage.Load(parentFilePath);
            ExtractFile(message, navigator);
        }

        /// <summary>
        /// The navigator's locator is a 1-based attachment index: a locator of "3" selects
        /// Attachments[2]. Passing checkSecurity as false skips S/MIME preprocessing, but the
        /// recursive call for an embedded message uses the default of true.
        /// </summary>
        public void ExtractFile(MapiMessage parentMessage, UriNavigator navigator, bool checkSecurity = true)
        {
            if (Cancelled) return;       
            if (checkSecurity)
            {
                Mime.AsposeMime.PreprocessSmime(parentMessage, false);
            }

            int aspAttachNum = Convert.ToInt32(navigator.CurrentPoint.Locator) -1; // zero index
            MapiAttachment attachment = parentMessage.Attachments[aspAttachNum];
            if (navigator.IsEndPoint) // Extract attachment
            {
                // Missing MAPI dates fall back to default(DateTime), not null.
                navigator.CurrentPoint.Created = attachment.GetPropertyDateTime(MapiPropertyTag.PR_CREATION_TIME) ?? default;
                navigator.CurrentPoint.LastMod = attachment.GetPropertyDateTime(MapiPropertyTag.PR_LAST_MODIFICATION_TIME) ?? default;
                navigator.CurrentPoint.DateSource = DocDateSource.MapiProperties;
                SaveAttachment(attachment, navigator.OutputFile, aspAttachNum);
            }
            else // Subcontent
            {
                // The navigator advances before recursing, so the nested expander reads the next
                // point, and PreviousPoint then refers to this attachment.
                navigator.CurrentPointIndex++;
                var embeddedMessage = AsposePstUtil.GetEmbeddedMessage(attachment);
                if (embeddedMessage != null) // msg
                {
                    AsposePstItemExpander pstListerRecur = new AsposePstItemExpander(this);
                    pstListerRecur.ExtractFile(embeddedMessage, navigator);
                }
                else
                {
                    // The provider of the next path point chooses the sub-expander. Another PST
                    // item expander, or one that accepts buffered input, gets the deflated bytes
                    // directly. Any other expander gets a temporary file.
                    var subLister = CreateSubExpander(navigator.CurrentPoint.Provider, false);
                    if (subLister.ExpanderType == Expanders.PstItemExpander)
                    {
                        (subLister as AsposePstItemExpander).ExtractFile(navigator.PreviousPoint.CompositeName, AsposePstUtil.DeflateAttachment(attachment), navigator);
                    }
                    else if (subLister.SupportsBufferedInput)
                    {
                        subLister.ExtractFile(navigator.PreviousPoint.CompositeName, AsposePstUtil.DeflateAttachment(attachment), navigator); // Treat it as a normal document
                    }
                    else
                    {
                        string tempPath = Path.Combine(TempDirectory, ExpanderBase.GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));
                        SaveAttachment(attachment, tempPath, aspAttachNum);
                        // Records the temporary path on the current point so it is tied to that
                        // point.
                        navigator.CurrentPoint.TempFile = tempPath;
                        subLister.ExtractFile(tempPath, null, navigator);
                    }
                    VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(subLister);
                }
            }
        }
        /// <summary>
        /// Marks the document as expanded, then turns any exception into a logged warning plus a
        /// ListingException on the document instead of rethrowing it.
        /// </summary>
        public void ListContents(DpsEmail parentDoc, MapiMessage message)
        {
            try
            {
                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
                ExpandMessage(parentDoc, message);
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning("PST Listing Error: " + ex.ToLogMessage(20));
                parentDoc.Exceptions.Add(new ListingException(Expanders.PstItemExpander, ex.Message, ex));
            }
        }
    
        void ExpandMessage(DpsEmail parentDoc, MapiMessage parentMessage)
        {
            // Image sources referenced by the HTML body are passed to the validity check for each
            // attachment.
            var inlineSources = MailUtil.LoadImageSourcesFromHtml(parentMessage.BodyHtml);
            for (int i = 0; i < parentMessage.Attachments.Count; ++i)
            {
                var attachment = parentMessage.Attachments[i];
                if (Cancelled) return;
                // The offset is incremented before the validity check, so skipped attachments
                // still use up an offset. If the first attachment is skipped, the next one gets
                // offset +2.
                ++CurrentOffset;
                if (!AsposePstUtil.IsValidFileAttachment(parentMessage, this, attachment, inlineSources))
                    continue; //Skip invalid attachments like p7s

                MapiMessage embeddedMessage = AsposePstUtil.GetEmbeddedMessage(attachment);
                if (embeddedMessage != null)
                {
                    // The child document title comes from the embedded message's subject, with a
                    // fallback of "msg".
                    var pstExpander = parentDoc.NewEmbeddedMessageAttachment(MailUtil.FileTitleFromSubject(embeddedMessage.Subject, "msg"), CurrentOffset, AsposePstUtil.GetMessageSize(embeddedMessage), attachment.ItemId);
                    if (this.ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk) 
                        this.SaveMapiMessageToDisk(embeddedMessage, pstExpander);
                    pstExpander.AppliedProcesses |= SubProcessFlags.Expand;
                    DocumentExpanded(pstExpander);
                    AsposePstUtil.SubProcessMessage(pstExpander, this, embeddedMessage);
                    // A child expander is created only when the embedded message has attachments
                    // of its own, and it is disposed after listing.
                    if (embeddedMessage.Attachments.Count > 0)
                    {
                        var childExpander = (AsposePstItemExpander)CreateSubExpander(pstExpander);
                        childExpander.ListContents(pstExpander, embeddedMessage);
                        VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(childExpander);
                    }
                }
                else
                {
                    // The reported size is the BinaryData length for by-value attachments and the
                    // ObjectData length otherwise. Each falls back to 0 when its data is null.
                    DpsDocument emailAttachment = parentDoc.NewFileAttachment(CurrentOffset,
                        AsposePstUtil.GetAttachmentName(attachment, i), AsposePstUtil.GetAttachMethod(attachment) == AttachMethod.AttachByValue ? attachment.BinaryData?.Length ?? 0 : attachment.ObjectData?.Data?.Length ?? 0, attachment.GetPropertyDateTime(MapiPropertyTag.PR_CREATION_TIME) ?? default, attachment.GetPropertyDateTime(MapiPropertyTag.PR_LAST_MODIFICATION_TIME) ?? default);
                    DocumentExpanded(emailAttachment);

                    // Attachment bytes are deflated only when some listing sub-process is
                    // requested. On success, the size is replaced by the deflated buffer's length.
                    if (ListingSubProcesses != SubProcessFlags.None) /*Load into memory only if desired*/
                    {
                        byte[] buffer;
                        AsposePstUtil.TryDeflateAttachment(emailAttachment, attachment, out buffer);
                        if (buffer != null)
                        {
                            emailAttachment.Size = buffer.Length;
                            ProcessFileAttachment(parentDoc, emailAttachment, buffer);
                        }
                    }
                }
            }
        }
    }//end class

}
