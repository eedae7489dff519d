/*
 * Shared machinery for extractors that read MAPI messages through Aspose.Email. It follows a
 * UriNavigator whose locators are 1-based attachment numbers, descending through embedded messages
 * until the end point. At the end point the attachment is written to the navigator's output file.
 * Otherwise an expander for the next point's provider takes over, fed either a decoded in-memory
 * buffer or a temp file. MessageContentFromMapiMessage builds a MessageContent from the targeted
 * message instead: its bodies, body format and referenced inline images. Each embedded message
 * passes through S/MIME preprocessing before it is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Aspose.Email.Mapi;
using IXVARO.Dps.Compound;
using IXVARO.Dps.FormatHelpers;
using IXVARO.Dps.Mail;
using IXVARO.Dps.Mail.Mime;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.Dps.ForensicImage;
using System.Text;
using Aspose.Email;

namespace IXVARO.Dps.Extractors
{
    public abstract class MailExtractorBase : ExtractorBase
    {
        /// <summary>
        /// Applies the Aspose license once, before the type is first used; the license stream is
        /// disposed afterwards.
        /// </summary>
        static MailExtractorBase()
        {
            using (Stream stream = Util.GetAsposeLicenseStream())
            {
                var license = new License();
                license.SetLicense(stream);
            }
        }
        #region Methods

        /// <summary>
        /// Reads the string as pairs of hex digits: "0A1B" gives [0x0A, 0x1B]. An odd-length string
        /// throws when its last single digit is read.
        /// </summary>
        public static byte[] EntryIdToByteArray(string entryId)
        {
            return Enumerable.Range(0, entryId.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(entryId.Substring(x, 2), 16))
                             .ToArray();
        }

        protected static MapiMessage UnwrapMessage(MapiMessage message)
        {
            return AsposeMime.PreprocessSmime(message);
        }

        protected void ExtractFromMessage(MapiMessage message, UriNavigator navigator)
        {
            // Locators are 1-based attachment numbers, so locator 1 selects Attachments[0].
            int locator = Convert.ToInt32(navigator.CurrentPoint.Locator);
            MapiAttachment att = message.Attachments[locator - 1];

            // At the end point the attachment itself is the result and is written to the output
            // file.
            if (navigator.IsEndPoint)
            {
                SaveAttachment(att, navigator.OutputFile);
                return;
            }

            // Advances before recursing or delegating, so the embedded message or the sub-expander
            // sees the next point as current.
            navigator.CurrentPointIndex++;
            if (IsEmbeddedMessage(att))
            {
                var subMessage = MapiMessageFromAttachment(att);
                MapiMessage unwrappedSubMessage = UnwrapMessage(subMessage);
                // Falls back to the message as loaded when S/MIME preprocessing returns null.
                ExtractFromMessage(unwrappedSubMessage ?? subMessage, navigator);
            }
            else
            {
                ExpanderBase expander = ExpanderMappings.CreateExpander(
                    navigator.CurrentPoint.Provider, PstIngestionTool, false);

                // A buffered expander gets the decoded bytes in memory, named after the previous
                // point. Any other expander gets a uniquely named temp file, which is also
                // recorded on the current point.
                if (expander.SupportsBufferedInput)
                {
                    byte[] buffer = DeflateAttachment(att);
                    expander.ExtractFile(navigator.PreviousPoint.CompositeName, buffer, navigator);
                }
                else
                {
                    string file = Path.Combine(
                        TempDirectory, 
                        ExpanderBase.GenerateUniqueFileName(navigator.PreviousPoint.CompositeName));

                    SaveAttachment(att, file);

                    navigator.CurrentPoint.TempFile = file;
                    expander.ExtractFile(file, null, navigator);
                }
            }           
        }

        protected MessageContent MessageContentFromMapiMessage(MapiMessage message, UriNavigator navigator)
        {
            // When the navigator is not yet at its end, the remaining points select a chain of
            // embedded messages, and the last one is read.
            if (!navigator.IsEndPoint)
            {
                navigator.CurrentPointIndex++;
                message = GetEmbeddedMessage(message, navigator);
            }

            var mc = new MessageContent
            {
                MessageClass = message.MessageClass
            };

            if (message.HasHtml())
            {
                mc.HtmlBody = message.BodyHtml;
            }

            if (message.HasPlainText())
            {
                mc.TextBody = message.Body;
            }

            if (message.HasRtf())
            {
                // RTF that contains picture groups is re-read by saving the message and loading it
                // with the Independentsoft MSG reader. If that fails, the Aspose RTF string is
                // encoded as UTF-8 instead.
                if (MessageContainsRtfWithImages(message))
                {
                    mc.RtfBodyHasImages = true;
                    try
                    {
                        using (var mem = new MemoryStream())
                        {
                            message.Save(mem);
                            mem.Position = 0;
                            var indepMessage = new Independentsoft.Msg.Message(mem);
                            mc.RtfBody = indepMessage.BodyRtf;
                        }
                    }
                    catch
                    {
                        if (!string.IsNullOrEmpty(message.BodyRtf))
                        {
                            mc.RtfBody = Encoding.UTF8.GetBytes(message.BodyRtf);
                        }
                    }
                }
                else
                {
                    mc.RtfBody = Encoding.UTF8.GetBytes(message.BodyRtf);
                }
            }
            
            BodyContentType bct = message.BodyType;

            // Body types other than these three leave BodyFormat at its default.
            switch (bct)
            {
                case BodyContentType.Html:
                    mc.BodyFormat = MessageBodyFormats.Html;
                    break;

                case BodyContentType.PlainText:
                    mc.BodyFormat = MessageBodyFormats.Text;
                    break;

                case BodyContentType.Rtf:
                    mc.BodyFormat = MessageBodyFormats.Rtf;
                    break;
            }

            // Image sources are collected once from the HTML body and reused to test each
            // attachment for a reference.
            List<string> imageSources = MailUtil.LoadImageSourcesFromHtml(message.BodyHtml);

            foreach (MapiAttachment att in message.Attachments)
            {
                string contentId = AsposePstUtil.GetContentId(att);
                string contentLocation = HttpUtility.UrlDecode(AsposePstUtil.GetContentLocation(att));
                // Any attachment with OLE object data that is not an embedded message marks the
                // content as having OLE objects.
                if (att.ObjectData != null && !IsEmbeddedMessage(att))
                {
                    mc.HasOleEmbeddedObjects = true;
                }

                bool isInlineImage = MailUtil.IsInlineImage(
                    att.MimeTag ?? "", contentId, contentLocation);

                // An attachment is added as an image only if it looks like an inline image and the
                // HTML or RTF body refers to it by content ID, location or image source.
                if (isInlineImage && MailUtil.BodyContainsImageReference(
                    contentId, message.BodyHtml, message.BodyRtf, contentLocation, imageSources))
                {
                    // The extension comes from the first non-empty of FileName, LongFileName and
                    // DisplayName; if all are empty, so is the extension.
                    string fname = att.FileName ?? "";

                    if (String.IsNullOrEmpty(fname)) fname = att.LongFileName ?? "";

                    if (String.IsNullOrEmpty(fname)) fname = att.DisplayName ?? "";

                    string ext = Path.GetExtension(fname);

                    mc.Images.Add(
                        new MessageContent.EmbeddedImage
                        {
                            ContentId = contentId,
                            ContentLocation = contentLocation,
                            FileExtension = ext,
                            Data = DeflateAttachment(att)
                        });
                }
            }

            return mc;
        }

        private static MapiMessage GetEmbeddedMessage(MapiMessage parentMessage, UriNavigator navigator)
        {
            int locator = Convert.ToInt32(navigator.CurrentPoint.Locator);
            MapiAttachment att = parentMessage.Attachments[locator - 1];
            
            MapiMessage subMessage = MapiMessageFromAttachment(att);
            // Each level passes through S/MIME preprocessing, keeping the raw message when that
            // returns null, before the next locator is applied to it.
            subMessage = UnwrapMessage(subMessage) ?? subMessage;

            if (navigator.IsEndPoint)
            {
                return subMessage;
            }

            navigator.CurrentPointIndex++;
            return GetEmbeddedMessage(subMessage, navigator);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get the decoded attachment as a byte array.
        /// </summary>
        /// <param name="att">The MAPI attachment.</param>
        /// <returns>The decoded data.</returns>
        private byte[] DeflateAttachment(MapiAttachment att)
        {
            byte[] bytes = null;
            // An OleData.mso attachment is converted to the file it wraps; if conversion fails,
            // bytes stay null and the fallbacks below apply.
            if ((att.FileName ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                using (var msOle = new MemoryStream(att.BinaryData))
                {
                    EmbeddedFile ef;
                    if (OleDataMso.TryConvert(msOle, out ef))
                    {
                        bytes = ef.Data;
                    }
                }
            }
            else if (att.ObjectData != null)
            {
                using (var ms = new MemoryStream())
                {
                    // Other OLE objects are extracted into a stream; an empty result counts as
                    // failure.
                    OleAttachmentUtil.ExtractOleAttachment(null, att.ObjectData.Data, ms);
                    if (ms.Length > 0)
                    {
                        bytes = ms.ToArray();
                    }
                }
            }

            if (bytes == null)
            {
                // Fallback order is raw binary data, then raw OLE data, then an empty array, so
                // the method never returns null.
                bytes = att.BinaryData ?? (att.ObjectData != null ? att.ObjectData.Data : null) ?? new byte[0];
            }

            return bytes;
        }

        private static bool IsEmbeddedMessage(MapiAttachment att)
        {
            // Only OLE object data flagged as an Outlook message counts as embedded.
            return att.ObjectData != null && att.ObjectData.IsOutlookMessage;
        }

        private static MapiMessage MapiMessageFromAttachment(MapiAttachment att)
        {
            using (var mem = new MemoryStream())
            {
                // Saving the attachment to memory and loading it back yields the embedded message
                // as a standalone MapiMessage.
                att.Save(mem);
                mem.Position = 0;
                
                return MapiMessage.Load(mem);
            }
        }

        private static bool MessageContainsRtfWithImages(MapiMessage message)
        {
            // A "{\pict" group anywhere in the RTF text is taken to mean the body has images.
            return !string.IsNullOrEmpty(message.BodyRtf)
                && message.BodyRtf.Contains("{\\pict");
        }

        private static void SaveAttachment(MapiAttachment att, string outputFile)
        {
            if (IsEmbeddedMessage(att))
            {
                var embeddedMessage = MapiMessageFromAttachment(att);
                // CreateNew throws if the output file already exists.
                using (var fileStream = new FileStream(outputFile, FileMode.CreateNew))
                {
                    embeddedMessage.Save(fileStream);
                }
            }
            else if ((att.FileName ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                using (var ms = new MemoryStream(att.BinaryData))
                {
                    EmbeddedFile ef;
                    if (OleDataMso.TryConvert(ms, out ef))
                    {
                        File.WriteAllBytes(outputFile, ef.Data);
                        // Files written from OLE data are passed to UnHideExcelWorkbookIfRequired;
                        // the raw att.Save fallbacks are not.
                        CompoundExpanderBase.UnHideExcelWorkbookIfRequired(outputFile, false);
                    }
                    else
                    {
                        att.Save(outputFile);
                    }
                }
            }
            else if (att.ObjectData != null)
            {
                using (FileStream fs = File.OpenWrite(outputFile))
                {
                    OleAttachmentUtil.ExtractOleAttachment(null, att.ObjectData.Data, fs);
                }

                CompoundExpanderBase.UnHideExcelWorkbookIfRequired(outputFile, false);
            }
            else if (att.BinaryData != null)
            {
                att.Save(outputFile);
            }
            else
            {
                // An attachment with no data still produces an empty output file, so the caller
                // always finds one.
                using (File.OpenWrite(outputFile))
                {
                }
            }
        }

        #endregion
    }
}
