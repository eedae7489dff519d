/*
 * Turns MIME mail parsed by Aspose into Independentsoft.Msg.Message objects, and strips S/MIME
 * wrapping from those messages or from PstMsgProcessor.Output.Email objects.
 * ToIndependentSoftMessage loads a file into a MailMessage and fills a new message: class, ids,
 * dates, transport headers, sender, recipients, bodies and attachments. PreprocessSmime takes the
 * first attachment, unwraps it with Smime.UnwrapSmimeEnvelope and parses the result as a new
 * MailMessage. It then reuses the same copy helpers to put the inner body and attachments back
 * onto the outer message. Most helpers come in pairs, one per target type, and the two
 * signature-index helpers use different conventions (zero-based with -1 versus one-based with 0),
 * so each remover must be matched with its own finder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Email;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;

namespace IXVARO.Dps.Mail.Mime
{
    internal static class ISoftMime
    {
        static ISoftMime()
        {
            // A static constructor runs once, before any member of this class is first used, so
            // the Aspose license is applied before any MailMessage load or MapiMessage conversion
            // below.
            using (Stream license = Util.GetAsposeLicenseStream())
            {
                new License().SetLicense(license);
            }
        }

        /// <summary>
        /// Appends one embedded attachment to the target for each source attachment, in source
        /// order; existing target attachments are kept, so PreprocessSmime can add inner
        /// attachments after removing the wrapper.
        /// </summary>
        public static void CopyAttachments(MailMessage source, Independentsoft.Msg.Message target)
        {
            foreach (Attachment attachment in source.Attachments)
            {
                var outboundAttachment = new Independentsoft.Msg.Attachment
                {
                    DisplayName = attachment.Name,
                    FileName = attachment.Name,
                    ObjectType = Independentsoft.Msg.ObjectType.Attachment,
                    Method = Independentsoft.Msg.AttachmentMethod.Embedded,
                    MimeTag = attachment.ContentType.MediaType,
                    ContentId = attachment.ContentId,
                    ContentDisposition = attachment.ContentDisposition.DispositionType,
                };
                Guid cid;
                // Any content id that parses as a GUID is blanked on the outbound attachment;
                // other ids are copied unchanged.
                if (Guid.TryParse(outboundAttachment.ContentId, out cid))
                {
                    outboundAttachment.ContentId = String.Empty;
                }
                // When the source has no content stream, Data and Size are left at their defaults
                // and the attachment is still added.
                if (attachment.ContentStream != null)
                {
                    // Rewinding first makes the copy start at byte 0 even if the stream was read
                    // earlier, for example by SetMimeMessageClass or an earlier copy.
                    attachment.ContentStream.Position = 0;
                    outboundAttachment.Data = new byte[attachment.ContentStream.Length];
                    outboundAttachment.Size = outboundAttachment.Data.Length;
                    attachment.ContentStream.Read(outboundAttachment.Data, 0, outboundAttachment.Data.Length);
                }
                target.Attachments.Add(outboundAttachment);
            }
        }

        /// <summary>
        /// Same mapping as the Independentsoft overload, but attachments are added by value and a
        /// missing stream yields an empty byte array instead of unset data.
        /// </summary>
        public static void CopyAttachments(MailMessage source, PstMsgProcessor.Output.Email target)
        {
            foreach (Attachment attachment in source.Attachments)
            {
                byte[] attachmentData;
                if (attachment.ContentStream != null)
                {
                    attachment.ContentStream.Position = 0;
                    attachmentData = new byte[attachment.ContentStream.Length];
                    attachment.ContentStream.Read(attachmentData, 0, attachmentData.Length);
                }
                else
                {
                    attachmentData = new byte[0];
                }
                var outboundAttachment = new PstMsgProcessor.Output.EmailAttachment
                {
                    Attachment = attachmentData,
                    AttachmentMethod = PstMsgProcessor.AttachmentMethod.ByValue,
                    DisplayName = attachment.Name,
                    Filename = attachment.Name,
                    MimeTag = attachment.ContentType.MediaType,
                    ContentId = attachment.ContentId,
                };
                Guid cid;
                // As in the other overload, a content id that parses as a GUID is replaced with an
                // empty string.
                if (Guid.TryParse(outboundAttachment.ContentId, out cid))
                {
                    outboundAttachment.ContentId = String.Empty;
                }
                target.Attachments.Add(outboundAttachment);
            }
        }

        /// <summary>
        /// Fills Body or BodyHtmlText from the first alternate view that is text with a non-empty
        /// stream, then falls back to the MailMessage properties for anything still blank.
        /// </summary>
        public static void CopyBodyFields(MailMessage source, Independentsoft.Msg.Message target)
        {
            try
            {
                // On S-MIME encrypted messages body sometimes return null. Protecting against such case and using body and htmlbody properties as default.
                foreach (AlternateView alternateView in source.AlternateViews)
                {
                    // Lowercasing keeps the "text" prefix test and the "text/html" comparison
                    // case-insensitive.
                    string contentType = alternateView.ContentType.MediaType.ToLower();
                    // For case emails with attachments which can cause multiple stream
                    if ((alternateView.ContentStream != null && contentType.StartsWith("text")) && alternateView.ContentStream.Length > 0)
                    {
                        alternateView.ContentStream.Position = 0;
                        byte[] buffer = new byte[alternateView.ContentStream.Length];
                        alternateView.ContentStream.Read(buffer, 0, buffer.Length);

                        // The view's declared charset picks the decoder; an unknown or missing
                        // charset throws, which the empty catch below absorbs, leaving the
                        // fallbacks to fill the fields.
                        var body = System.Text.Encoding.GetEncoding(alternateView.ContentType.CharSet).GetString(buffer);
                        if (String.IsNullOrEmpty(body))
                        {
                            // An empty decoded body ends the search entirely rather than trying
                            // later views.
                            break;
                        }
                        // At most the first 25 characters after trimming are checked for an HTML
                        // marker; a shorter body is checked whole.
                        var htmlCheckText = body.TrimStart().Substring(0, Math.Min(25, body.TrimStart().Length)).ToUpper();
                        // Setting html and plain-test bodies
                        if (contentType == "text/html" || htmlCheckText.StartsWith("<!DOCTYPE HTML ") || htmlCheckText.StartsWith("<HTML "))
                        {
                            // Each break means only the first qualifying view is used, so at most
                            // one of BodyHtmlText and Body is set from the views.
                            target.BodyHtmlText = body; // Avoid writing HTML to both properties; looking at you Exchange 2007
                            break;
                        }

                        // A text view that is neither declared HTML nor starts with an HTML marker
                        // is treated as plain text.
                        target.Body = body;
                        break;
                    }
                }
            }
            catch
            {
            }

            // Whitespace-only bodies also count as empty here, so a view holding only blanks is
            // replaced by source.Body, or by "" when that is null.
            if (String.IsNullOrWhiteSpace(target.Body))
            {
                target.Body = source.Body ?? "";
            }
            // The HTML fallback applies only when the source says its body is HTML and no HTML was
            // taken from a view.
            if (source.IsBodyHtml && String.IsNullOrEmpty(target.BodyHtmlText))
            {
                target.BodyHtmlText = source.HtmlBody ?? "";
            }
        }

        /// <summary>
        /// Mirror of the Independentsoft overload, writing HtmlContent and Content instead of
        /// BodyHtmlText and Body.
        /// </summary>
        public static void CopyBodyFields(MailMessage source, PstMsgProcessor.Output.Email target)
        {
            try
            {
                // On S-MIME encrypted messages body sometimes return null. Protecting against such case and using body and htmlbody properties as default.
                foreach (AlternateView alternateView in source.AlternateViews)
                {
                    string contentType = alternateView.ContentType.MediaType.ToLower();
                    // For case emails with attachments which can cause multiple stream
                    if ((alternateView.ContentStream != null && contentType.StartsWith("text")) && alternateView.ContentStream.Length > 0)
                    {
                        alternateView.ContentStream.Position = 0;
                        byte[] buffer = new byte[alternateView.ContentStream.Length];
                        alternateView.ContentStream.Read(buffer, 0, buffer.Length);

                        var body = System.Text.Encoding.GetEncoding(alternateView.ContentType.CharSet).GetString(buffer);
                        if (String.IsNullOrEmpty(body))
                        {
                            break;
                        }
                        // Example: a body of "   <html lang=x>..." trims to "<html lang=x>" and
                        // uppercases to "<HTML LANG=X>", which matches "<HTML "; a body starting
                        // "<html>" has no space after the tag name and does not match.
                        var htmlCheckText = body.TrimStart().Substring(0, Math.Min(25, body.TrimStart().Length)).ToUpper();
                        // Setting html and plain-test bodies
                        if (contentType == "text/html" || htmlCheckText.StartsWith("<!DOCTYPE HTML ") || htmlCheckText.StartsWith("<HTML "))
                        {
                            target.HtmlContent = body; // Avoid writing HTML to both properties; looking at you Exchange 2007
                            break;
                        }

                        target.Content = body;
                        break;
                    }
                }
            }
            catch
            {
            }

            // As above, a null, empty or whitespace-only Content is replaced by source.Body or "".
            if (String.IsNullOrWhiteSpace(target.Content))
            {
                target.Content = source.Body ?? "";
            }
            if (source.IsBodyHtml && String.IsNullOrEmpty(target.HtmlContent))
            {
                target.HtmlContent = source.HtmlBody ?? "";
            }
        }

        /// <summary>
        /// Every address becomes an SMTP recipient of the given type, appended after any recipients
        /// already present.
        /// </summary>
        public static void CopyRecipients(MailAddressCollection source, Independentsoft.Msg.Message target, Independentsoft.Msg.RecipientType recipientType)
        {
            foreach (MailAddress address in source)
            {
                target.Recipients.Add(new Independentsoft.Msg.Recipient
                {
                    DisplayName = address.DisplayName,
                    EmailAddress = address.Address,
                    AddressType = "SMTP",
                    RecipientType = recipientType,
                });
            }
        }

        /// <summary>
        /// Does nothing unless the message's security type is SMIME_Signed or SMIME_Encrypted; any
        /// failure inside is logged and rethrown as EncryptedFileException.
        /// </summary>
        public static void PreprocessSmime(Independentsoft.Msg.Message msg, bool getSignedContent)
        {
            // Fetch the Msg security flags to see if the Email is encrypted       
            MessageSecurityTypes secType = Outlook.PstUtil.GetSecurityType(msg);

            // If the Email Message is smime then unenvelope the Attachments and Delete the Original SMime Attachment
            if (secType == MessageSecurityTypes.SMIME_Signed || secType == MessageSecurityTypes.SMIME_Encrypted)
            {
                try
                {
                    // If the Email is S/MIME signed then don't delete the first Attach which contains the content rather delete the p7s attachment.
                    if (secType == MessageSecurityTypes.SMIME_Signed)
                        RemoveSmimeSignatureAttachment(msg);

                    // If there are no attachments in an encrypted message, then there is nothing to process
                    if (msg.Attachments.Count == 0) return;

                    // unwrap the first attachment, this is an encrypted file
                    byte[] smimeFileBuffer = msg.Attachments[0].GetBytes();
                    // The wrapper attachment is removed before unwrapping, so if unwrapping or
                    // parsing later throws, the message has already lost it.
                    msg.Attachments.RemoveAt(0);
                    byte[] dataBuffer = Smime.UnwrapSmimeEnvelope(smimeFileBuffer);
                    if (dataBuffer == null)
                    {
                        // A null unwrap result is turned into an exception so it reaches the same
                        // catch and becomes an EncryptedFileException.
                        throw new NullReferenceException("Could not unwrap smime envelope.");
                    }
                    using (var ms = new MemoryStream(dataBuffer))
                    {
                        // The unwrapped bytes are parsed as a complete MIME message, whose body
                        // and attachments replace the removed wrapper.
                        var smimeParsedMessage = MailMessage.Load(ms);
                        if (getSignedContent)
                        {
                            // Body fields are overwritten only when requested; CopyBodyFields
                            // still fills only fields it finds text for or that are blank.
                            CopyBodyFields(smimeParsedMessage, msg);
                        }

                        // copy over all the attachments.
                        CopyAttachments(smimeParsedMessage, msg);
                        // A second removal pass strips a signature attachment that arrived with
                        // the inner attachments; each call removes at most the first match.
                        RemoveSmimeSignatureAttachment(msg);
                    }
                }
                catch (Exception ex)
                {
                    // The null-conditional keeps the warning itself from throwing while building
                    // the text.
                    Log.Warning("Failed to remove SMIME security on " + msg?.DisplayName + ": " + ex);
                    throw new EncryptedFileException(string.Format("Failed to remove smime security. Detail: {0}", ex.Message), ex);
                }
            }
        }

        /// <summary>
        /// Unlike the Independentsoft overload, this one does not read the security type from the
        /// message and always tries to unwrap; securityType only decides whether a signature is
        /// removed first.
        /// </summary>
        public static void PreprocessSmime(MessageSecurityTypes securityType, PstMsgProcessor.Output.Email msg, bool getSignedContent = false)
        {
            try
            {
                // If the Email is S/MIME signed then don't delete the first Attach which contains the content rather delete the p7s attachment.
                if (securityType == MessageSecurityTypes.SMIME_Signed)
                    RemoveSmimeSignatureAttachment(msg);

                // If there are no attachments in an encrypted message, then there is nothing to process
                if (msg.Attachments.Count == 0) return;

                // unwrap the first attachment, this is an encrypted file
                byte[] smimeFileBuffer = msg.Attachments[0].Attachment;
                // As above, the wrapper is removed before unwrapping, so a later failure leaves
                // the email without it.
                msg.Attachments.RemoveAt(0);
                byte[] dataBuffer = Smime.UnwrapSmimeEnvelope(smimeFileBuffer);
                if (dataBuffer == null)
                {
                    throw new NullReferenceException("Could not unwrap smime envelope.");
                }
                using (var ms = new MemoryStream(dataBuffer))
                {
                    var smimeParsedMessage = MailMessage.Load(ms);
                    if (getSignedContent)
                    {
                        CopyBodyFields(smimeParsedMessage, msg);
                    }

                    // copy over all the attachments.
                    CopyAttachments(smimeParsedMessage, msg);
                    // Removes a signature attachment brought in from the inner message, at most
                    // one per call.
                    RemoveSmimeSignatureAttachment(msg);
                }
            }
            catch (Exception ex)
            {
                // The message id is used in the warning, with an empty string in its place when it
                // is null.
                Log.Warning("Failed to remove SMIME security on [ " + (msg.InternetMessageId ?? String.Empty) + " ]: " + ex);
                throw new EncryptedFileException("Failed to remove smime security. Detail: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Removes the first attachment that SmimeSignatureAttachmentIndex reports, using its
        /// zero-based result with -1 meaning none.
        /// </summary>
        public static void RemoveSmimeSignatureAttachment(Independentsoft.Msg.Message message)
		{
            // Find the signature attachment
            int signatureIndex = SmimeSignatureAttachmentIndex(message);
            // -1 is the zero-based finder's "not found" value.
            if (signatureIndex == -1)
            {
                // no signature attachment
                return;
            }
            message.Attachments.RemoveAt(signatureIndex);
        }


        /// <summary>
        /// Pairs with the one-based finder, where 0 means none, so the list index is the result
        /// minus one.
        /// </summary>
        public static void RemoveSmimeSignatureAttachment(PstMsgProcessor.Output.Email message)
        {
            // Find the signature attachment
            int signatureIndex = SmimeSignatureAttachmentIndex(message);
            if (signatureIndex == 0)
            {
                // no signature attachment
                return;
            }
            // Example: a signature in the third attachment gives index 3 and removes position 2.
            message.Attachments.RemoveAt(signatureIndex - 1);
        }

        /// <summary>
        /// Starts from plain IPM.NOTE and lets the first attachment with a matching type decide the
        /// class; signature types are tested before envelope types.
        /// </summary>
        public static void SetMimeMessageClass(MailMessage source, Independentsoft.Msg.Message target)
        {
            target.MessageClass = "IPM.NOTE";
            foreach (Attachment attachment in source.Attachments)
            {
                string contentType = attachment.ContentType.MediaType.ToLower();
                if (contentType == "application/x-pkcs7-signature" ||
                    contentType == "application/pkcs7-signature" ||
                    contentType == "multipart/signed" ||
                    contentType == "application/pgp-signature")
                {
                    // "multipart/signed" appears in both lists; since this test runs first, it
                    // always yields the signed class.
                    target.MessageClass = "IPM.NOTE.SMIME.SIGNED";
                    break;
                }
                if (contentType == "application/x-pkcs7-mime" ||
                    contentType == "application/pkcs7-mime" ||
                    contentType == "multipart/signed")
                {
                    target.MessageClass = "IPM.NOTE.SMIME";
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the zero-based position of the first attachment whose lowercased MIME tag Smime
        /// accepts as a signature type or whose lowercased display name is in
        /// PstUtil.SecureAttachNamesList, or -1.
        /// </summary>
        public static int SmimeSignatureAttachmentIndex(Independentsoft.Msg.Message message)
        {
            if (message.Attachments.Count > 0)
            {
                int index = 0;
                foreach (Independentsoft.Msg.Attachment attachment in message.Attachments)
                {
                    // if it is either the mime type marked as signature OR the name is marked as a signature filename
                    // then we consider it to be a signature attachment
                    if (Smime.IsSignatureMimeType((attachment.MimeTag ?? string.Empty).ToLower()) ||
                        Outlook.PstUtil.SecureAttachNamesList.Contains((attachment.DisplayName?.ToLower() ?? string.Empty)))
                    {
                        return index;
                    }

                    index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same test as the Independentsoft overload, but counting starts at 1 so that 0 can mean
        /// no signature attachment.
        /// </summary>
        public static int SmimeSignatureAttachmentIndex(PstMsgProcessor.Output.Email message)
        {
            if (message.Attachments.Count > 0)
            {
                int index = 1;
                foreach (PstMsgProcessor.Output.EmailAttachment attachment in message.Attachments)
                {
                    // if it is either the mime type marked as signature OR the name is marked as a signature filename
                    // then we consider it to be a signature attachment
                    if (Smime.IsSignatureMimeType((attachment.MimeTag ?? string.Empty).ToLower()) ||
                        Outlook.PstUtil.SecureAttachNamesList.Contains((attachment.DisplayName?.ToLower() ?? string.Empty)))
                    {
                        return index;
                    }

                    index++;
                }
            }
            return 0;
        }

        /// <summary>
        /// Opens the file or buffer as a stream, builds the message from the Aspose parse, and
        /// records the stream length as the message size.
        /// </summary>
        public static Independentsoft.Msg.Message ToIndependentSoftMessage(string fileName, byte[] buffer)
        {
            // using the stream, create the mailmessage and extract the msg
            Independentsoft.Msg.Message target;
            using (Stream stream = FileExtensions.OpenRead(fileName, buffer, 8096))
            {
                target = ToIndependentSoftMessage(AsposeMime.CreateMailMessage(fileName, stream));
                // The size is read while the stream is still open inside the using block.
                target.Size = stream.Length;
            }
            return target;
        }

        /// <summary>
        /// Maps an already parsed MailMessage field by field; the order matters only in that the
        /// class is set before, and the attachments after, everything else.
        /// </summary>
        static Independentsoft.Msg.Message ToIndependentSoftMessage(MailMessage source)
        {
            var target = new Independentsoft.Msg.Message();
            SetMimeMessageClass(source, target);
            target.InternetMessageId = source.MessageId;
            target.Subject = source.Subject;
            target.ClientSubmitTime = source.Date;
            // if this is an exception, it means that the delivery date could not be determined and is therefore left blank
            try
            {

                // Delivery time is taken from an Aspose MapiMessage conversion; if that throws, it
                // is rebuilt from headers below.
                var m = Aspose.Email.Mapi.MapiMessage.FromMailMessage(source);
                target.MessageDeliveryTime = m.DeliveryTime.SanitizeDateTime();
            }
            catch (Exception)
            {
                // MinValue is the "not found" marker; it stays MinValue if no header parses.
                DateTime dt = DateTime.MinValue;
                try
                {
                    // Check for DateTime in X-List-Received-Date header
                    if (source.Headers.Contains("X-List-Received-Date"))
                    {
                        // When this header is present it alone is tried, even if it fails to
                        // parse; Received headers are consulted only when it is absent.
                        DateTime.TryParse(source.Headers.Get("X-List-Received-Date"), out dt);
                    }
                    else
                    {
                        // X-List-Received-Date header is absent. Check for DateTime in Received header.
                        var recvdHeaders = source.Headers.GetValues("Received"); // Check the Received-header(s)
                        if (recvdHeaders != null && recvdHeaders.Length > 0)
                        {
                            // Only the first Received header is used. Example: "from a by b; <date
                            // text>" splits into two parts; the first fails to parse and the
                            // second is used if it parses.
                            var splitHeader = recvdHeaders[0].Split(';');
                            foreach (var part in splitHeader)
                            {
                                // TryParse resets dt to MinValue on each failure, so a header with
                                // no parsable part leaves the marker in place.
                                if (DateTime.TryParse(part, out dt))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore; can't find the message-date.
                }

                // A found date is converted to UTC; the MinValue marker is stored unchanged.
                target.MessageDeliveryTime = (dt == DateTime.MinValue ? dt : dt.ToUniversalTime());
            }

            // transport headers
            System.Text.StringBuilder headerBuilder = new System.Text.StringBuilder();
            // Each header name is written once as "name: value" on its own line.
            foreach (string headerName in source.Headers)
            {
                headerBuilder.AppendLine(String.Format("{0}: {1}", headerName, source.Headers[headerName]));
            }
            target.TransportMessageHeaders = headerBuilder.ToString();

            // sender
            if (source.From != null)
            {
                // From maps to the sender fields, with the address type always set to SMTP.
                target.SenderName = source.From.DisplayName;
                target.SenderEmailAddress = source.From.Address;
                target.SenderAddressType = "SMTP";
            }
            // representing
            if (source.Sender != null)
            {
                // Sender maps to the sent-representing fields, again as SMTP.
                target.SentRepresentingName = source.Sender.DisplayName;
                target.SentRepresentingEmailAddress = source.Sender.Address;
                target.SentRepresentingAddressType = "SMTP";
            }
            // recipients
            CopyRecipients(source.To, target, Independentsoft.Msg.RecipientType.To);
            // To, then Cc, then Bcc recipients are appended in that order.
            CopyRecipients(source.CC, target, Independentsoft.Msg.RecipientType.Cc);
            CopyRecipients(source.Bcc, target, Independentsoft.Msg.RecipientType.Bcc);

            // body
            CopyBodyFields(source, target);
            // attachments
            CopyAttachments(source, target);

            return target;
        }
    }
}
