using System;
using System.IO;
using System.Linq;
using Aspose.Email;
using Aspose.Email.Mapi;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps.Mail.Outlook;
using Attachment = Aspose.Email.Attachment;

namespace IXVARO.Dps.Mail.Mime
{
    /// <summary>
    /// Provides extension methods for E-Mail formats that
    /// utilize the Aspose.Email library.
    /// </summary>
    internal static class AsposeMime
    {
        /// <summary>
        /// The license is set once per AppDomain, before any Aspose call in this class.
        /// </summary>
        static AsposeMime()
        {
            // Set Aspose Email license 
            using (var stream = Util.GetAsposeLicenseStream())
            {
                var license = new Aspose.Email.License();
                license.SetLicense(stream);
            }
        }


        /// <summary>
        /// Removes the s/mime signature attachment from the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        private static void RemoveSmimeSignatureAttachment(MapiMessage message)
        {
            var index = SmimeSignatureAttachmentIndex(message);
            if (index == -1) { return; }
            message.Attachments.RemoveAt(index);
        }

        /// <summary>
        /// Preprocesses a SMIME encrypted msg file and returns a copy of the file with
        /// security header processed and removed.
        /// </summary>
        /// <param name="inputMessage"></param>
        /// <returns>MapiMessage.</returns>
        /// <exception cref="EncryptedFileException">Thrown when the security type is SMIME encrypted.</exception>
        public static MapiMessage PreprocessSmime(MapiMessage inputMessage)
        {
            var securityType = Outlook.PstUtil.GetSecurityType(inputMessage);
            var isSigned = (securityType == MessageSecurityTypes.SMIME_Encrypted || securityType == MessageSecurityTypes.SMIME_Signed);

            if (isSigned == false) { return null; }

            try
            {
                // A clone is used because the envelope steps remove attachments from the message
                // they work on.
                var message = inputMessage.Clone();
                // True means the clone is already processed, or has nothing left to unwrap.
                if (CheckForSignedEnvelope(securityType, message, true))
                {
                    return message;
                }

                // GetEnvelopeBytes removes the signature attachment from the clone and throws if
                // none exists.
                using (var ms = new MemoryStream(GetEnvelopeBytes(message)))
                {
                    var mailMessage = MailMessage.Load(ms);
                    var mapiMessageCopy = MapiMessage.FromMailMessage(mailMessage);
                    // The reloaded copy may carry its own signature attachment, which is removed
                    // here.
                    RemoveSmimeSignatureAttachment(mapiMessageCopy);
                    return mapiMessageCopy;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to remove SMIME security on " + inputMessage?.DisplayName + ": " + ex);
                throw new EncryptedFileException("Failed to remove s/mime security. Detail: " + ex.Message, ex);
            }

        }


        /// <summary>
        /// Preprocesses a SMIME encrypted msg file and returns a copy of the file with
        /// security header processed and removed(no sigature attachments).
        /// </summary>
        /// <param name="msg">Aspose MapiMessage used to interpret the input file.</param>
        /// <param name="getSignedContent">True to get content from the contained smime file; otherwise false.
        /// Recommend false if the msg file has no content.</param>
        /// <exception cref="EncryptedFileException">Thrown when the security type is SMIME encrypted.</exception>
        public static void PreprocessSmime(MapiMessage msg, bool getSignedContent)
        {
            // Is this an encrypted msg file? 

            var securityType = Outlook.PstUtil.GetSecurityType(msg);
            var isSigned = (securityType == MessageSecurityTypes.SMIME_Signed) || (securityType == MessageSecurityTypes.SMIME_Encrypted);

            if (!isSigned)
            {
                return;
            }

            try
            {
                if (CheckForSignedEnvelope(securityType, msg, getSignedContent))
                {
                    return;
                }

                using (var ms = new MemoryStream(GetEnvelopeBytes(msg)))
                {
                    var mailMessage = MailMessage.Load(ms);


                    if (getSignedContent)
                    {
                        // The body is replaced only when asked, because a bodyless inner part
                        // would otherwise overwrite a usable body.
                        CopyBodyFields(mailMessage, msg);
                    }


                    // Attachments from the unwrapped message are merged, not replaced, and
                    // duplicates are skipped.
                    CopyAttachments(mailMessage, msg);

                    RemoveSmimeSignatureAttachment(msg);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to remove SMIME security on [ {msg?.DisplayName ?? msg?.InternetMessageId ?? string.Empty} ]: " + ex);
                throw new EncryptedFileException("Failed to remove s/mime security. Detail: " + ex.Message, ex);
            }

        }


        /// <summary>
        /// Converts the specified file to a <see cref="MapiMessage"/> object
        /// </summary>
        /// <param name="fileName">Name of the file only used to help indicate what file type we are trying
        /// to cast into a MapiMessage object.</param>
        /// <param name="buffer">The source buffer to cast into <see cref="MapiMessage"/>.</param>
        /// <returns>MapiMessage.</returns>
        public static MapiMessage ToMapiMessage(string fileName, byte[] buffer)
        {
            // The stream reads the buffer when one is given, otherwise the file. The name also
            // decides EML versus EMLX parsing.
            using (Stream mailStream = FileExtensions.OpenRead(fileName, buffer, 8096))
            {
                return MapiMessage.FromMailMessage(CreateMailMessage(fileName, mailStream));
            }
        }


        internal static MailMessage CreateMailMessage(string fileName, Stream stream)
        {
            // The stream is rewound because callers may pass a stream that has already been read.
            stream.Seek(0, SeekOrigin.Begin);
            LoadOptions mailLoadOptions;
            // Only the ".emlx" extension selects EMLX loading, and the match is case-sensitive.
            // Everything else loads as EML, keeping TNEF attachments.
            if (fileName?.EndsWith(".emlx") == true)
            {
                mailLoadOptions = new EmlxLoadOptions();
            }
            else
            {
                mailLoadOptions = new EmlLoadOptions() { PreserveTnefAttachments = true };
            }

            return MailMessage.Load(stream, mailLoadOptions);

        }

        /// <summary>
        /// Two attachments count as equal only if every listed property matches and the bytes are
        /// identical. Length is compared first so the byte loop stays in range.
        /// </summary>
        private static bool AttachmentExists(this MapiAttachment newAttachment, MapiAttachment existingAttachment)
        {
            if (existingAttachment == null) { return false; }

            if (existingAttachment.CodePage != newAttachment.CodePage) { return false; }
            if (existingAttachment.Content.GetType() != newAttachment.Content.GetType()) { return false; }
            if (existingAttachment.DisplayName != newAttachment.DisplayName) { return false; }
            if (existingAttachment.Extension != newAttachment.Extension) { return false; }
            if (existingAttachment.FileName != newAttachment.FileName) { return false; }
            if (existingAttachment.IsInline != newAttachment.IsInline) { return false; }
            if (existingAttachment.ItemId != newAttachment.ItemId) { return false; }
            if (existingAttachment.LongFileName != newAttachment.LongFileName) { return false; }
            if (existingAttachment.BinaryData.Length != newAttachment.BinaryData.Length)
            {
                return false;
            }

            // compare bytes
            return !existingAttachment
                .BinaryData
                .Where((t, i) => t != newAttachment.BinaryData[i])
                .Any();
        }

        private static bool CheckForSignedEnvelope(MessageSecurityTypes securityType, MapiMessage msg, bool getSignedContent = true)
        {


            // Aspose does not seem to support all s/mime type attachment messages.
            // If the s/mime envelope parse has succeeded, return early.
            if (PreprocessSmimeEnvelope(msg, getSignedContent)) { return true; }

            // If the envelope parse fails, a signed message whose signature part wraps the signed
            // content (smime.p7m, multipart/signed) is unwrapped by the envelope step; otherwise
            // a detached signature part is dropped and the message is used as is.
            if (securityType == MessageSecurityTypes.SMIME_Signed)
            {
                var index = SmimeSignatureAttachmentIndex(msg);
                var part = index == -1 ? null : msg.Attachments[index];
                if (part != null && ((part.FileName ?? part.LongFileName ?? string.Empty).ToLower() == PstUtil.SecureAttachNames.Smimep7m
                    || (part.MimeTag ?? string.Empty).ToLower() == Smime.ContentTypeSmime3))
                {
                    return false;
                }
                RemoveSmimeSignatureAttachment(msg);
                return true;
            }

            // No attachments left means there is no envelope to unwrap, so callers stop here.
            if (msg.Attachments.Count == 0)
            {
                return true;
            }

            return false;
        }

        private static void CopyAttachments(MailMessage source, MapiMessage target)
        {
            // The comparison is O(n·m) with a byte compare per pair, which is acceptable for the
            // small attachment counts per message.
            foreach (MapiAttachment attachment in MapiMessage.FromMailMessage(source).Attachments)
            {
                // If the attachment exists, do not copy the attachment.
                // The aspose smime parser may not work on some form of smime messages, so we'd add a duplicate attachment.
                var exists = false;
                foreach (MapiAttachment targetAttachment in target.Attachments)
                {
                    if (attachment.AttachmentExists(targetAttachment))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists) { target.Attachments.Add(attachment); }

            }
        }

        private static void CopyBodyFields(MailMessage source, MapiMessage target)
        {
            try
            {
                // Get body content
                foreach (AlternateView view in source.AlternateViews)
                {

                    // The first non-empty text view wins. An HTML view sets the HTML body, and any
                    // other text type sets the plain body.
                    var mediaType = view.ContentType.MediaType.ToLower();
                    if (view.ContentStream != null &&
                        // Look for text formats
                        mediaType.StartsWith("text") &&
                        view.ContentStream.Length > 0)
                    {

                        view.ContentStream.Position = 0;
                        byte[] bytes = new byte[view.ContentStream.Length];
                        view.ContentStream.Read(bytes, 0, bytes.Length);

                        // An unknown charset throws here. The catch below then falls through to
                        // the fallbacks.
                        var content = System.Text.Encoding.GetEncoding(view.ContentType.CharSet).GetString(bytes);

                        if (string.IsNullOrEmpty(content))
                        {
                            break;
                        }

                        target.SetBodyContent(content,
                            mediaType == "text/html" ? BodyContentType.HTML : BodyContentType.PlainText);

                        break;
                    }
                }
            }
            catch
            {
                // continue, but we didn't get a new body value...
            }



            // Get the unsigned text from the mail message in case we don't have body content yet, 
            // ( signed content will not be accessible until the message is re-loaded again... fall back
            // to what the smime parse delivered)
            if (string.IsNullOrWhiteSpace(target.Body))
            {
                target.SetBodyContent(source.Body ?? string.Empty, BodyContentType.PlainText);
            }

            // Process html if needed
            if (source.IsBodyHtml && string.IsNullOrEmpty(target.BodyHtml))
            {
                target.SetBodyContent(source.HtmlBody ?? string.Empty, BodyContentType.HTML);
            }
        }

        private static byte[] GetEnvelopeBytes(MapiMessage msg)
        {
            byte[] inputBytes = null;
            // Only the first matching signature attachment is unwrapped and removed.
            var index = SmimeSignatureAttachmentIndex(msg);
            if (index >= 0)
            {
                inputBytes = msg.Attachments[index].BinaryData;
                msg.Attachments.RemoveAt(index);
                inputBytes = Smime.UnwrapSmimeEnvelope(inputBytes);
            }

            if (inputBytes == null)
            {
                // The exception is thrown when no signature attachment exists or when unwrapping
                // returned null. Callers turn it into EncryptedFileException.
                throw new NullReferenceException("Could not unwrap s/mime envelope.");
            }
            return inputBytes;
        }

        /// <summary>
        /// Sometimes the s/mime parser will throw an exception on bodyless messages.
        /// If available attachments are copied back and the new message and manipulated
        /// as if it  were a FromMapiMessage conversion.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="getSignedContent"></param>
        /// <returns>True if the message could be expanded in it's envelope; otherwise false.  False will indicate
        /// the process should continue; skip reloading the message upon returning to the call site.</returns>
        private static bool PreprocessSmimeEnvelope(MapiMessage msg, bool getSignedContent = false)
        {
            try
            {
                var mailMessage = msg.ToMailMessage(new MailConversionOptions { PreserveEmbeddedMessageFormat = true });

                // False tells the caller to try the attachment-based unwrap.
                if (!mailMessage.IsSigned && !mailMessage.IsEncrypted) { return false; }

                if (mailMessage.IsSigned)
                {
                    // Remove the signature envelope
                    mailMessage = mailMessage.RemoveSignature();
                }

                if (mailMessage.IsEncrypted)
                {
                    // return the decrypted content
                    mailMessage = mailMessage.Decrypt();
                }

                if (getSignedContent)
                {
                    CopyBodyFields(mailMessage, msg);
                }

                CopyAttachments(mailMessage, msg);

                RemoveSmimeSignatureAttachment(msg);

                return true;
            }
            catch (Exception)
            {
                // Any parse failure just selects the fallback path, so the exception is
                // deliberately dropped.
                return false;
            }
        }

        /// <summary>
        /// Gets the index of the s/mime signature attachment.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>System.Int32.</returns>
        private static int SmimeSignatureAttachmentIndex(MapiMessage message)
        {
            // Returns the zero-based index of the first attachment whose MIME type or lowercased
            // file name marks it as an S/MIME signature, or -1 if there is none.
            if (message.Attachments.Count > 0)
            {
                var index = 0;
                foreach (MapiAttachment attachment in message.Attachments)
                {
                    var mimeType = (attachment.MimeTag ?? string.Empty).ToLower();
                    var name = (attachment.FileName ?? attachment.LongFileName ?? string.Empty).ToLower();
                    if (Smime.IsSignatureMimeType(mimeType) || PstUtil.SecureAttachNamesList.Contains(name))
                    {
                        return index;
                    }

                    index++;
                }

            }

            return -1;
        }

    }

}
