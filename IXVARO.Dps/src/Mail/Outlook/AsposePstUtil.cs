/*
 * Turns Outlook items, whether read from a personal storage file or loaded as a single MAPI
 * message, into DpsEmail documents. Each document gets item metadata, sender and recipients,
 * appointment, contact, journal, task and distribution-list data, body text and hashes.
 * SubProcessMessage drives one message: it fixes the message class from S/MIME attachment names,
 * preprocesses S/MIME, then runs SetMessageMetadata, SetContent and hashing in that order,
 * recording failures in doc.Exceptions instead of throwing. Attachment helpers classify each
 * attachment by its PR_ATTACH_METHOD value and supply its bytes, name or linked-file path for
 * display names and hashing. Named-property readers match on NameId and return fixed defaults when
 * the property is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using Aspose.Email.Mime;
using Aspose.Email.Storage.Pst;

using dtSearch.Engine;

using Independentsoft.Msg;

using IXVARO.Dps.Compound;
using IXVARO.Dps.Content;
using IXVARO.Dps.FormatHelpers;
using IXVARO.Dps.Hashing;
using IXVARO.Dps.Mail.Meta;
using IXVARO.Dps.Mail.Mime;
using IXVARO.EdaCommon;
using IXVARO.FileIdentification;

using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;

namespace IXVARO.Dps.Mail.Outlook
{
    public static partial class AsposePstUtil
    {
        /// <summary>
        /// The static constructor runs once, before the first use of any member of this class, so
        /// the license is applied before any storage or message call made here.
        /// </summary>
        static AsposePstUtil ()
        {
            // The license stream is disposed as soon as SetLicense returns; the license does not
            // need the stream after that.
            using (var stream = Util.GetAsposeLicenseStream())
            {
                new Aspose.Email.License().SetLicense(stream);
            }
        }

        /// <summary>
        /// Property tags for the attachment content location, wide and ANSI variants;
        /// GetContentLocation tries the W tag first and uses the A tag only when the W value is
        /// null or empty.
        /// </summary>
        private const long PrAttachContentLocationA = 923992094;
        private const long PrAttachContentLocationW = 923992095;
        /// <summary>
        /// NameId strings compared by MatchProperty against MapiNamedProperty.NameId with exact
        /// string equality, so a difference in case or padding makes the lookup return its absent
        /// default.
        /// </summary>
        private const string ApptColor = "8214";
        private const string ApptStateFlags = "8217";
        private const string CommonEnd = "8517";
        private const string CommonStart = "8516";
        private const string Companies = "8539";
        /// <summary>
        /// Read by GetAppointmentData only as a fallback when the calendar conversion leaves
        /// EndTime at DateTime.MinValue.
        /// </summary>
        private const long PrEndDate = 0x00610040;
        /// <summary>
        /// Read with GetLong into doc.IconIndex by SetMessageMetadata when the message carries it.
        /// </summary>
        private const long PrIconIndex = 0x10800003;
        private const string Private = "8506";
        /// <summary>
        /// When present, its long value is mapped to text by PstUtil.MapLastVerbExecuted; otherwise
        /// LastVerbExecuted stays "None".
        /// </summary>
        private const long PrLastVerbExecuted = 0x10810003;
        private const string RecurPattern = "8232";
        private const string Recurring = "8223";
        private const string ReminderNextTime = "8560";
        private const string TeamTask = "8103";
        /// <summary>
        /// Read by GetAppointmentData only as a fallback when the calendar conversion leaves
        /// StartTime at DateTime.MinValue.
        /// </summary>
        private const long PrStartDate = 0x00600040;

        /// <summary>
        /// Pairs the item's entry id, as hex, with the extracted message. The key is computed
        /// before the try block so it exists even when extraction fails. A failed extraction does
        /// not throw; the caller gets a placeholder message in its place.
        /// </summary>
        public static KeyValuePair<string, MapiMessage> CreateIdAndMessagePairing(PersonalStorage pst, MessageInfo item)
        {
            var key = item.EntryId.ToHexString();
            MapiMessage mapiMsg;
            try
            {
                mapiMsg = pst.ExtractMessage(item);
            }
            catch (Exception ex)
            {
                // DisplayTo is cut to its first 100 characters, and a null DisplayTo gives an
                // empty string, so the detail text stays short and never fails on a missing value.
                var exceptionMessage = "Unable to read complete entry from mail store. Partial details of the entry are:\n" +
                                       $"EntryId=[{item.EntryIdString}]\n" +
                                       $"To=[{item.DisplayTo?.Left(100) ?? string.Empty}]\n" +
                                       $"Subject=[{item.Subject}]";
                // The same marker starts the subject and the body; the body then carries the
                // partial details and the full exception text, separated by "||".
                mapiMsg = new MapiMessage("Error@EDA", "Error@EDA", "@@LN::ERROR@@", $"@@LN::ERROR@@||{exceptionMessage}||{ex}");
            }

            return new KeyValuePair<string, MapiMessage>(key, mapiMsg);
        }

        /// <summary>
        /// Returns the bytes of one attachment, chosen by kind. An OLE attachment is unpacked from
        /// PR_ATTACH_DATA_OBJ. An "OleData.mso" attachment is converted when OleDataMso can convert
        /// it, and returned raw when it cannot. Any other attachment yields BinaryData. Every
        /// exception is wrapped in a BufferAccessException, so callers see one exception type for a
        /// failed read.
        /// </summary>
        public static byte[] DeflateAttachment(MapiAttachment attachment)
        {
            try
            {
                if (IsOleAttachment(attachment))
                {
                    using (var ms = new MemoryStream())
                    {
                        // The unpacked payload is written into the memory stream, and the stream's
                        // whole contents become the result.
                        OleAttachmentUtil.ExtractOleAttachment(null, attachment.GetPropertyBytes(MapiPropertyTag.PR_ATTACH_DATA_OBJ), ms);

                        return ms.ToArray();
                    }
                }

                // A null LongFileName is treated as empty, and the name match ignores case.
                if ((attachment.LongFileName ?? string.Empty).Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
                {
                    // ObjectData is preferred when present; BinaryData is used only when
                    // ObjectData is null.
                    byte[] oleBytes = attachment.ObjectData == null ? attachment.BinaryData : attachment.ObjectData.Data;
                    using (var ms = new MemoryStream(oleBytes))
                    {
                        if (FormatHelpers.OleDataMso.TryConvert(ms, out var output))
                        {
                            return output.Data;
                        }
                    }
                    // When conversion fails, the unconverted bytes are returned rather than
                    // nothing, so the caller still has data to hash or store.
                    return oleBytes;
                }

                // Every other attach method, including by-value and linked attachments, returns
                // BinaryData unchanged, which can be null or empty; TryDeflateAttachment and
                // HashAttachments treat both as no data.
                return attachment.BinaryData;
            }
            catch (Exception ex)
            {
                throw new BufferAccessException("Exception occurred retrieving attachment data/buffer.", ex);
            }
        }
        /// <summary>
        /// Chooses a display name in priority order. First comes the embedded message subject, the
        /// OLE object name or the "OleData.mso" file title, depending on kind. If that gives
        /// nothing, it falls back to LongFileName, FileName, then DisplayName. When all are blank,
        /// a TNEF attachment gets a numbered name and anything else gets "[Untitled Attachment]".
        /// Every returned name passes through SanitizeMetadata.
        /// </summary>
        public static string GetAttachmentName(MapiAttachment attachment, int attachNum)
        {
            string attachName = string.Empty;

            var embeddedMessage = GetEmbeddedMessage(attachment);
            if (embeddedMessage != null)
            {
                attachName = embeddedMessage.Subject;
            }
            else if (IsOleAttachment(attachment))
            {
                // A failure to read the OLE name is swallowed, so the name falls through to the
                // file-name chain below.
                try
                {
                    attachName = OleAttachmentUtil.GetNameForOleAttachment(null, attachment.GetPropertyBytes(MapiPropertyTag.PR_ATTACH_DATA_OBJ));
                }
                catch
                {
                }
            }
            else if ((attachment.FileName ?? string.Empty).Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                using (var ms = new MemoryStream(attachment.ObjectData == null ? attachment.BinaryData : attachment.ObjectData.Data))
                {
                    if (FormatHelpers.OleDataMso.TryConvert(ms, out var output))
                    {
                        attachName = output.FileTitle;
                    }
                }
            }

            // Only a null or empty special name falls through; a whitespace-only subject or title
            // is returned as is, while the fallbacks below also skip whitespace-only values.
            if (!string.IsNullOrEmpty(attachName))
            {
                return attachName.SanitizeMetadata();
            }

            attachName = attachment.LongFileName;
            if (string.IsNullOrWhiteSpace(attachName))
            {
                attachName = attachment.FileName;
            }
            if (string.IsNullOrWhiteSpace(attachName))
            {
                attachName = attachment.DisplayName;
            }
            if (string.IsNullOrWhiteSpace(attachName))
            {
                // MimeTag is null-safe and compared in lower case, so "Application/MS-TNEF" also
                // matches.
                if ((attachment.MimeTag?.ToLower() ?? "") == "application/ms-tnef")
                {
                    // The number is one-based and zero-padded to five digits: attachNum 4 gives
                    // "ATT00005.ms-tnef".
                    attachName = $"ATT{(attachNum + 1):D5}.ms-tnef";
                }
                else
                {
                    attachName = "[Untitled Attachment]";
                }
            }

            return attachName.SanitizeMetadata();
        }

        /// <summary>
        /// An attachment without PR_ATTACH_METHOD reports NoAttachment, so IsAttachByValue,
        /// IsOleAttachment, IsEmbeddedMessage and IsLinkedAttachment all return false for it.
        /// </summary>
        public static AttachMethod GetAttachMethod(MapiAttachment attachment)
        {
            if (!attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_METHOD))
            {
                return AttachMethod.NoAttachment;
            }

            // The stored short is cast straight to AttachMethod, so an undefined value passes
            // through and matches none of the predicates.
            return (AttachMethod)(attachment.Properties[MapiPropertyTag.PR_ATTACH_METHOD].GetShort());
        }

        /// <summary>
        /// Tries the wide content-id property, then the ANSI one; the result is never null, which
        /// lets callers pass it on without checks.
        /// </summary>
        public static string GetContentId(MapiAttachment attachment)
        {
            var contentId = attachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W);
            if (!string.IsNullOrEmpty(contentId))
            {
                return contentId;
            }

            return attachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_CONTENT_ID_A) ?? string.Empty;
        }

        /// <summary>
        /// Same W-then-A order as GetContentId, using this class's own location tags; the result is
        /// never null.
        /// </summary>
        public static string GetContentLocation(MapiAttachment attachment)
        {
            var location = attachment.GetPropertyString(PrAttachContentLocationW);
            if (!string.IsNullOrEmpty(location)) 
            {
                return location;
            }

            return attachment.GetPropertyString(PrAttachContentLocationA) ?? string.Empty;
        }
        
        /// <summary>
        /// Retrieves the DistributionList data from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="doc"></param>
        public static void GetDistributionListDataFromStream(Stream stream, DpsEmail doc)
        {
            // The stream is loaded from its current position and is not disposed here, so the
            // caller keeps ownership of it.
            var message = MapiMessage.Load(stream);

            GetDistributionListData(message, doc);
        }
        
        /// <summary>
        /// Returns null unless the attach method is AttachEmbeddedMessage. Otherwise the attachment
        /// bytes, preferring ObjectData, are parsed as a complete message. Each call parses the
        /// bytes again; nothing is cached.
        /// </summary>
        public static MapiMessage GetEmbeddedMessage(MapiAttachment attachment)
        {
            if (!IsEmbeddedMessage(attachment))
            {
                return null;
            }

            using (var ms = new MemoryStream(attachment.ObjectData == null ? attachment.BinaryData : attachment.ObjectData.Data))
            {
                return MapiMessage.Load(ms);
            }
        }

        /// <summary>
        /// Returns PR_MESSAGE_SIZE when stored. Otherwise it estimates a size from the subject, the
        /// three sender fields, one body and the attachment data. Example: subject 10, address type
        /// 4, address 15, name 8, plain body 100 and one 2000-byte attachment total 2137. String
        /// parts count characters while attachments count bytes.
        /// </summary>
        public static long GetMessageSize(MapiMessage message)
        {
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_MESSAGE_SIZE))
            {
                return message.Properties[MapiPropertyTag.PR_MESSAGE_SIZE].GetLong();
            }

            long length = 0;

            length += message.Subject?.Length ?? 0;
            length += (message.SenderAddressType?.Length ?? 0) + (message.SenderEmailAddress?.Length ?? 0) + (message.SenderName?.Length ?? 0);

            // Only the body matching BodyType is counted, so a message holding both HTML and RTF
            // is not counted twice.
            switch (message.BodyType)
            {
                case BodyContentType.Html:
                    length += message.BodyHtml?.Length ?? 0;
                    break;
                case BodyContentType.Rtf:
                    length += message.BodyRtf?.Length ?? 0;
                    break;
                default:
                    length += message.Body?.Length ?? 0;
                    break;
            }

            if ((message.Attachments != null) && (message.Attachments.Count > 0))
            {
                foreach (var attachment in message.Attachments)
                {
                    // BinaryData wins when it is non-null, even if it is empty; ObjectData is read
                    // only when BinaryData is null.
                    if (attachment.BinaryData != null)
                    {
                        length += attachment.BinaryData.Length;
                    }
                    else
                    {
                        length += attachment.ObjectData?.Data?.Length ?? 0;
                    }
                }
            }

            return length;
        }

        /// <summary>
        /// Opens the parent's working file, or the supplied buffer, and counts every item in the
        /// store; the read stream is disposed once counting ends.
        /// </summary>
        public static int GetPstItemsCount(DpsDocument parentDoc, byte[] parentBuffer)
        {
            using (var fs = parentDoc.WorkingFile.OpenRead(parentBuffer))
            {
                return CountPst(fs);
            }
        }

        /// <summary>
        /// True only for AttachByValue; a missing attach-method property counts as NoAttachment and
        /// gives false.
        /// </summary>
        public static bool IsAttachByValue(MapiAttachment attachment)
        {
            return GetAttachMethod(attachment) == AttachMethod.AttachByValue;
        }

        /// <summary>
        /// True only for AttachOle; used by DeflateAttachment and GetAttachmentName to pick the OLE
        /// extraction path.
        /// </summary>
        public static bool IsOleAttachment(MapiAttachment attachment)
        {
            return GetAttachMethod(attachment) == AttachMethod.AttachOle;
        }

        /// <summary>
        /// Decides whether an attachment is listed as a file. It is rejected when it is an inline
        /// image the body refers to, a linked file missing from disk, an empty ".bin", or an
        /// embedded message whose class is in the filter. Everything else is accepted. imgList
        /// holds the image sources already parsed from the HTML body.
        /// </summary>
        public static bool IsValidFileAttachment(MapiMessage parentMessage, ExpanderBase expander, MapiAttachment attachment, List<string> imgList)
        {
            #region Validation Checks

            var attContentId = GetContentId(attachment);
            var attContentLocation = GetContentLocation(attachment);

            // Both tests must hold: an image that looks inline but is not referenced by the body
            // is still kept as a file attachment.
            if (MailUtil.IsInlineImage(attachment.MimeTag, attContentId, attContentLocation) &&
                MailUtil.BodyContainsImageReference(attContentId, parentMessage.BodyHtml, parentMessage.BodyRtf, attContentLocation, imgList))
            {
                return false;
            }

            // Only linked attachments can fail this test, and the file existence check happens at
            // call time.
            if (IsMissingLinkedAttachment(attachment))
            {
                return false;
            }

            // ignore empty ".bin" files...generally this is a MAC OUTLOOK EXPRESS issue, where small MIMIE files are being
            // included with an empty ".bin" file as the actual type, which is an error in the MAC file structure and thus
            // corrupts the useable data.  It most commonly occurs in Vcard shortcut attachments.
            if (attachment.Extension == ".bin")
            {
                // A null BinaryData makes this comparison false, so only a present but zero-length
                // ".bin" is rejected; the extension match is case-sensitive.
                if (attachment.BinaryData?.Length == 0)
                {
                    return false;
                }
            }

            // ignore embedded email headers
            MapiMessage embeddedMsg = AsposePstUtil.GetEmbeddedMessage(attachment);
            // A non-embedded attachment that passed the checks above is a valid file.
            if (embeddedMsg == null)
            {
                return true;
            }

            // A null message class is compared as empty, so the filter can exclude class-less
            // embedded messages by listing an empty string.
            return !expander.PstExpanderOptions.PstMessageClassFilter.Contains(embeddedMsg.MessageClass ?? String.Empty);

            #endregion
        }

        /// <summary>
        /// Copies read/unsent state, flag icon and in-reply-to id from the message into the
        /// document; SetMessageMetadata calls it once per message.
        /// </summary>
        public static void SetPstItemMetadata(DpsEmail doc, MapiMessage message)
        {
            var mailFlags = message.Flags;

            // Read is forced to false when MailStoreCat is Unknown, whatever the MSGFLAG_READ bit
            // says.
            doc.Read = doc.MailStoreCat != FileCategory.Unknown && mailFlags.HasFlag(MapiMessageFlags.MSGFLAG_READ);
            doc.UnSent = mailFlags.HasFlag(MapiMessageFlags.MSGFLAG_UNSENT);

            if (message.Properties.ContainsKey(MapiPropertyTag.PR_FLAG_ICON))
            {
                doc.FlagIcon = message.Properties[MapiPropertyTag.PR_FLAG_ICON].GetInt32();
            }

            // The plain in-reply-to tag is tried before the wide one; a missing value leaves
            // InReplyToId empty rather than null.
            var inReplyToProp = message.Properties[MapiPropertyTag.PR_IN_REPLY_TO_ID] ?? message.Properties[MapiPropertyTag.PR_IN_REPLY_TO_ID_W];
            doc.InReplyToId = inReplyToProp?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Processes one message into doc. It sets the message class and runs S/MIME preprocessing,
        /// then extracts metadata and, when required, content. Next it hashes when the listing asks
        /// for hashes, and last it either clears the content fields or attaches content headers.
        /// Each stage records its own failure in doc.Exceptions so later stages still run.
        /// </summary>
        public static void SubProcessMessage(DpsEmail doc, ExpanderBase expander, MapiMessage message)
        {
            // A message class already on the document is kept; the message's class, upper-cased,
            // fills it only when blank.
            if (string.IsNullOrWhiteSpace(doc.MessageClass)) 
            {
                doc.MessageClass = message.MessageClass?.ToUpperInvariant() ?? string.Empty;
            }
            // Takes the first attachment whose lower-cased file name is in
            // PstUtil.SecureAttachNamesList; its original file name then decides the class below.
            var secureAtt = message.Attachments.FirstOrDefault(x => PstUtil.SecureAttachNamesList.Contains(x.FileName?.ToLower() ?? string.Empty))?.FileName ?? string.Empty;
            // "smime.p7m" and "smime.p7s" override any class set above, with case ignored; other
            // listed names leave the class unchanged.
            if (secureAtt.Equals("smime.p7m", StringComparison.OrdinalIgnoreCase))
            {
                doc.MessageClass = "IPM.NOTE.SMIME";
            }
            else if (secureAtt.Equals("smime.p7s", StringComparison.OrdinalIgnoreCase))
            {
                doc.MessageClass = "IPM.NOTE.SMIME.SIGNED";
            }

            // An encrypted message that cannot be opened is marked encrypted and not decrypted,
            // with the exception text kept as notes; processing then carries on with metadata.
            try
            {
                AsposeMime.PreprocessSmime(message, expander.ContentRequired());
            }
            catch (EncryptedFileException ex)
            {
                doc.IsEncrypted = true;
                doc.IsDecrypted = false;
                doc.EncryptionNotes = ex.Message;
            }

            try
            {
                // The Meta flag is set before the call, so it is recorded as applied even when
                // extraction throws part way.
                doc.AppliedProcesses |= SubProcessFlags.Meta;
                SetMessageMetadata(doc, expander, message);
            }
            catch (Exception ex)
            {
                doc.Exceptions.Add(new MetadataExtractionException("Failed to retrieve all metadata for the message", ex));
            }

            if (expander.ContentRequired())
            {
                try
                {
                    // As with Meta, the Content flag is set before SetContent runs, so it stays
                    // set even if extraction fails.
                    doc.AppliedProcesses |= SubProcessFlags.Content;
                    SetContent(doc, expander, message);
                }
                catch (Exception ex)
                {
                    doc.Exceptions.Add(new ContentExtractonException(ex.Message, ex));
                }
            }

            // Hashing follows metadata and content extraction, so the document handed to the
            // hashers already carries both. AnalysisPerformsAllHashing picks the local
            // HashMailItem, which can add attachment hashes, over the expander's HashMailContent.
            if ((expander.ListingSubProcesses & SubProcessFlags.Hash) == SubProcessFlags.Hash)
            {
                if (expander.AnalysisPerformsAllHashing)
                {
                    HashMailItem(doc, expander, message);
                }
                else
                {
                    expander.HashMailContent(doc);
                }
            }

            // Content that was extracted but not requested by the listing is cleared. Example:
            // ContentRequired() is true, so content was extracted, but ListingSubProcesses lacks
            // Content, so ResetContentFields runs. The else branch also runs when no content was
            // extracted at all.
            if (((expander.ListingSubProcesses & SubProcessFlags.Content) != SubProcessFlags.Content) && ((doc.AppliedProcesses & SubProcessFlags.Content) == SubProcessFlags.Content))
            {
                doc.ResetContentFields();
            }
            else
            {
                {
                    // Headers are built from the document's metadata, which is why this runs after
                    // SetMessageMetadata.
                    var docHeaders = ContentHeaders.GetContentHeaders(doc);
                    // The headers are either prepended to the content, with ContentSize updated to
                    // the new length, or kept in ContentHeaders apart from it.
                    if (expander.IncludeMetadataInContent)
                    {
                        doc.Content = ContentHeaders.AddHeaderToContent(doc.Content, docHeaders);
                        doc.ContentSize = doc.Content.Length;
                    }
                    else
                    {
                        doc.ContentHeaders = docHeaders;
                    }

                    // The size check uses ContentSize after any header prepending, so the headers
                    // count toward MaxContentBuffer.
                    if (doc.ContentSize > expander.MaxContentBuffer)
                    {
                        expander.PutContent(doc, doc.Content);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps DeflateAttachment without throwing. Any exception is recorded on doc as a
        /// ListingException for the PST expander and buffer stays null. Returns true only when the
        /// buffer is non-null and non-empty, so an attachment with no data also gives false.
        /// </summary>
        public static bool TryDeflateAttachment(DpsDocument doc, MapiAttachment attachment, out byte[] buffer)
        {
            buffer = null;

            try
            {
                buffer = AsposePstUtil.DeflateAttachment(attachment);
            }
            catch (BufferAccessException dex)
            {
                doc.Exceptions.Add(new ListingException(Expanders.PstExpander, dex.Message, dex));
            }
            catch (Exception ex)
            {
                doc.Exceptions.Add(new ListingException(Expanders.PstExpander, ex.Message, ex));
            }

            return !buffer.IsNullOrEmpty();
        }

        /// <summary>
        /// Builds an address entry from one recipient. For "EX" recipients the X400 address is
        /// taken from the W, A or plain email property, first found. An SMTP address that itself
        /// looks like X400 is then cleared. Finally any address equal to the display name is
        /// blanked, so a name that merely repeats the address is not stored twice.
        /// </summary>
        private static AddressEntry AddressEntryFromRecipient(MapiRecipient r)
        {
            var displayName = r.DisplayName ?? String.Empty;
            var smtpAddress = r.EmailAddress ?? string.Empty;
            var x400Address = string.Empty;
            // The address type is sanitized before comparison, and the comparison with "EX" is
            // exact and case-sensitive.
            var type = (r.AddressType ?? string.Empty).SanitizeMetadata();

            if (type == "EX")
            {
                if (r.Properties.ContainsKey(MapiPropertyTag.PR_EMAIL_ADDRESS_W))
                {
                    x400Address = r.Properties[MapiPropertyTag.PR_EMAIL_ADDRESS_W].ToString();
                }
                else if (r.Properties.ContainsKey(MapiPropertyTag.PR_EMAIL_ADDRESS_A))
                {
                    x400Address = r.Properties[MapiPropertyTag.PR_EMAIL_ADDRESS_A].ToString();
                }
                else if (r.Properties.ContainsKey(MapiPropertyTag.PR_EMAIL_ADDRESS))
                {
                    x400Address = r.Properties[MapiPropertyTag.PR_EMAIL_ADDRESS].ToString();
                }

                if (!String.IsNullOrEmpty(x400Address))
                {
                    // The SMTP field is cleared only when an X400 address was found and the
                    // EmailAddress value is itself in X400 form, which avoids holding the same
                    // X400 value in both fields.
                    if (MailUtil.IsX400(smtpAddress))
                    {
                        smtpAddress = string.Empty;
                    }
                }
            }

            // Example: when DisplayName and EmailAddress hold the same string, SmtpAdress is
            // stored empty and the entry keeps only the name.
            if (displayName == smtpAddress)
            {
                smtpAddress = string.Empty;
            }
            if (displayName == x400Address)
            {
                x400Address = string.Empty;
            }

            return new AddressEntry { DisplayName = displayName, X400Address = x400Address, SmtpAdress = smtpAddress };
        }

        /// <summary>
        /// The storage is disposed as soon as the count returns, and the caller keeps ownership of
        /// the stream.
        /// </summary>
        private static int CountPst(Stream stream)
        {
            using (var pst = PersonalStorage.FromStream(stream, false))
            {
                return CountPstFolder(pst.RootFolder);
            }
        }
        
        /// <summary>
        /// Sums ContentCount over the folder and all its subfolders, depth first; a folder with no
        /// subfolders returns just its own count.
        /// </summary>
        private static int CountPstFolder(FolderInfo folder)
        {
            var count = folder.ContentCount;
            foreach (var subFolder in folder.GetSubFolders())
            {
                count += CountPstFolder(subFolder);
            }

            return count;
        }

        /// <summary>
        /// Builds appointment data from the calendar view of the message. Times, location, all-day,
        /// meeting status and recurrence come from the converted object and from named properties,
        /// with property fallbacks for missing times. Any failure is logged, recorded and replaced
        /// by default appointment data, so AppointmentData is never left unset.
        /// </summary>
        private static void GetAppointmentData(MapiMessage message, DpsEmail doc)
        {
            #region Set the Appointment Meta Data
            try
            {
                var appt = (MapiCalendar)message.ToMapiMessageItem();

                var appt2 = new Meta.Appointment
                {
                    StartTime = appt.StartDate.ToValidatedUniversalTime(),
                    EndTime = appt.EndDate.ToValidatedUniversalTime(),
                    Location = appt.Location ?? string.Empty,
                    IsAllDayEvent = appt.IsAllDay,
                    MeetingStatus = GetMeetingStatus(MatchNamedLongProperty(message.NamedProperties.Values, ApptStateFlags)),
                    IsRecurring = MatchNamedBooleanProperty(message.NamedProperties.Values, Recurring),
                };

                // some messages do not have the appropriate fields populated via conversions, so go with properties when the
                // cannonical object values return empty.
                if (appt2.StartTime == DateTime.MinValue)
                {
                    // The fallback is used only when the converted StartTime is DateTime.MinValue
                    // and the property exists; otherwise MinValue stays.
                    if (appt.Properties.ContainsKey(PrStartDate))
                    {
                        appt2.StartTime = appt.Properties[PrStartDate].GetDateTime().ToValidatedUniversalTime();
                    }
                }
                if (appt2.EndTime == DateTime.MinValue)
                {
                    if (appt.Properties.ContainsKey(PrEndDate))
                    {
                        appt2.EndTime = appt.Properties[PrEndDate].GetDateTime().ToValidatedUniversalTime();
                    }
                }
                // Recurrence type comes from the pattern frequency; the pattern text comes from
                // the named property when present.
                if (appt2.IsRecurring)
                {
                    appt2.RecurrenceType = appt.Recurrence.RecurrencePattern.Frequency.ToString();
                    if (string.IsNullOrEmpty(appt2.RecurrenceType))
                    {
                        appt2.RecurrenceType = RecurrenceType.None.ToString();
                    }

                    appt2.RecurrencePattern = MatchNamedStringProperty(message.NamedProperties.Values, RecurPattern);
                    // With no stored pattern text, the appointment is round-tripped through ICS
                    // and handed to the ICS helper, which writes recurrence data into
                    // doc.AppointmentData. Only RecurrencePattern is copied back, because
                    // doc.AppointmentData is replaced by appt2 below.
                    if (!string.IsNullOrEmpty(appt2.RecurrenceType) && string.IsNullOrEmpty(appt2.RecurrencePattern))
                    {
                        using (var ms = new MemoryStream())
                        {
                            appt.Save(ms, AppointmentSaveFormat.Ics);
                            // The stream is rewound so Load reads the ICS written just above from
                            // its start.
                            ms.Position = 0;
                            var apptAposeCal = Aspose.Email.Calendar.Appointment.Load(ms);
                            AsposeIcsUtil.SetRecurrenceData(doc, apptAposeCal, new Dictionary<string, string>());
                        }
                        appt2.RecurrencePattern = doc.AppointmentData.RecurrencePattern;
                    }
                }

                // A non-recurring appointment always ends with RecurrenceType "None".
                if (string.IsNullOrEmpty(appt2.RecurrenceType))
                {
                    appt2.RecurrenceType = "None";
                }

                doc.AppointmentData = appt2;
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to retrieve {doc.MessageClassMapping} content for message {message.DisplayName}. {ex}");
                doc.Exceptions.Add(new ContentExtractonException($"Failed to retrieve {doc.MessageClassMapping} content for message.", ex));
                GetDefaultAppointmentData(doc);
            }
            #endregion
        }

        /// <summary>
        /// Wide long pathname first, then ANSI; the result is never null.
        /// </summary>
        private static string GetAttachmentLongPathname(MapiAttachment attachment)
        {
            var attPath = attachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_LONG_PATHNAME_W);
            if (!string.IsNullOrEmpty(attPath))
            {
                return attPath;
            }

            return attachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_LONG_PATHNAME_A) ?? string.Empty;
        }

        /// <summary>
        /// Same W-then-A order for the short pathname; PathFromLinkedAttachment uses it only when
        /// the long pathname is blank.
        /// </summary>
        private static string GetAttachmentPathname(MapiAttachment attachment)
        {
            var attPath = attachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_PATHNAME_W);
            if (!string.IsNullOrEmpty(attPath))
            {
                return attPath;
            }

            return attachment.GetPropertyString(MapiPropertyTag.PR_ATTACH_PATHNAME_A) ?? string.Empty;
        }
        
        /// <summary>
        /// Fills AppointmentData with empty strings, default dates and fresh empty lists, so code
        /// that later adds attendees or sets the organizer finds non-null members.
        /// </summary>
        private static void GetDefaultAppointmentData(DpsEmail doc)
        {
            doc.AppointmentData = new Meta.Appointment
            {
                AppointmentType = string.Empty,
                EndTime = new DateTime(),
                IsAllDayEvent = false,
                IsRecurring = false,
                Location = string.Empty,
                MeetingStatus = "NonMeeting",
                Optional = new AddressEntryList(),
                Organizer = new AddressEntry(),
                RecurrencePattern = string.Empty,
                RecurrenceType = "None",
                Required = new AddressEntryList(),
                Resources = new AddressEntryList(),
                StartTime = new DateTime()
            };
        }

        /// <summary>
        /// Used for every non-contact item so ContactData always exists with empty strings and
        /// default dates in every field.
        /// </summary>
        private static void GetDefaultContactData(DpsEmail doc)
        {
            doc.ContactData = new Contact
            {
                AssistantName = string.Empty,
                AssistantPhone = string.Empty,
                Birthday = new DateTime(),
                BusinessAddress = string.Empty,
                BusinessFax = string.Empty,
                BusinessHomePage = string.Empty,
                BusinessPhone = string.Empty,
                BusinessPhone2 = string.Empty,
                CellularPhone = string.Empty,
                Company = string.Empty,
                CompanyMainPhone = string.Empty,
                ContactEmail = string.Empty,
                ContactEmail2 = string.Empty,
                ContactEmail2DisplayAs = string.Empty,
                ContactEmail3 = string.Empty,
                ContactEmail3DisplayAs = string.Empty,
                ContactEmailDisplayAs = string.Empty,
                CustomerId = string.Empty,
                DepartmentName = string.Empty,
                DisplayName = string.Empty,
                DisplayNamePrefix = string.Empty,
                GovernmentId = string.Empty,
                HomeAddress = string.Empty,
                HomeFax = string.Empty,
                HomePhone = string.Empty,
                HomePhone2 = string.Empty,
                InstantMessengerAddress = string.Empty,
                JobTitle = string.Empty,
                ManagerName = string.Empty,
                OfficeLocation = string.Empty,
                OtherAddress = string.Empty,
                PersonalHomePage = string.Empty,
                Spouse = string.Empty,
                WeddingAnniversary = new DateTime(),
            };
        }

        /// <summary>
        /// Default journal data for non-journal items and for failed journal reads; types are empty
        /// and both times are default.
        /// </summary>
        private static void GetDefaultJournalData(DpsEmail doc)
        {
            doc.JournalData = new Journal
            {
                EndTime = new DateTime(),
                JournalType = string.Empty,
                JournalTypeDescription = string.Empty,
                StartTime = new DateTime()
            };
        }

        /// <summary>
        /// Default task data still reads the common start/end times and the companies list from the
        /// message's named properties; everything else is a neutral value such as "NotStarted" or
        /// 0.
        /// </summary>
        private static void GetDefaultTaskData(MapiMessage message, DpsEmail doc)
        {
            doc.TaskData = new Meta.Task
            {
                ActualWork = 0,
                CommonEndTime = MatchNamedDateTimeProperty(message.NamedProperties.Values, CommonEnd),
                CommonStartTime = MatchNamedDateTimeProperty(message.NamedProperties.Values, CommonStart),
                Companies = GetNamedPropertyMvEntries(message.NamedProperties.Values, Companies),
                CompletedDate = new DateTime(),
                DelegationState = "None",
                Delegator = string.Empty,
                DueDate = new DateTime(),
                IsTaskCompleted = false,
                IsTeamTask = false,
                Owner = string.Empty,
                Ownership = "None",
                PercentComplete = 0,
                StartDate = new DateTime(),
                Status = "NotStarted",
                TaskType = string.Empty,
                TotalWork = 0
            };
        }

        /// <summary>
        /// Builds task data from the message's follow-up flag. Completion gives PercentComplete 100
        /// and Status "Completed", otherwise 0 and "NotStarted". Due and start dates come from the
        /// follow-up options. Called after the task step in SetMessageMetadata, so it replaces
        /// whatever TaskData that step set.
        /// </summary>
        private static void GetFollowupTaskData(MapiMessage message, DpsEmail doc)
        {
            bool taskComplete = FollowUpManager.GetOptions(message).IsCompleted;

            doc.TaskData = new Meta.Task
            {
                ActualWork = 0,
                CommonEndTime = MatchNamedDateTimeProperty(message.NamedProperties.Values, CommonEnd),
                CommonStartTime = MatchNamedDateTimeProperty(message.NamedProperties.Values, CommonStart),
                Companies = String.Empty,
                CompletedDate = new DateTime(),
                DelegationState = "Owned",
                Delegator = string.Empty,
                DueDate = FollowUpManager.GetOptions(message).DueDate.ToValidatedUniversalTime(),
                IsTaskCompleted = taskComplete,
                IsTeamTask = false,
                Owner = string.Empty,
                Ownership = "New",
                PercentComplete = taskComplete ? 100 : 0,
                StartDate = FollowUpManager.GetOptions(message).StartDate.ToValidatedUniversalTime(),
                Status = taskComplete ? "Completed" : "NotStarted",
                TaskType = String.Empty,
                TotalWork = 0
            };
        }

        /// <summary>
        /// Converts the message to its journal view for type, description and times; on failure it
        /// logs, records the exception and falls back to default journal data.
        /// </summary>
        private static void GetJournalData(MapiMessage message, DpsEmail doc)
        {
            #region Set the Journal Meta Data
            try
            {
                var jour = (MapiJournal)message.ToMapiMessageItem();

                doc.JournalData = new Journal
                {
                    JournalType = jour.BriefDescription ?? string.Empty,
                    JournalTypeDescription = jour.Description ?? string.Empty,
                    StartTime = jour.StartTime.ToValidatedUniversalTime(),
                    EndTime = jour.EndTime.ToValidatedUniversalTime()
                };
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to retrieve Journal content for message {message.DisplayName}. {ex}");
                doc.Exceptions.Add(new ContentExtractonException("Failed to retrieve Journal content for message.", ex));
                GetDefaultJournalData(doc);
            }
            #endregion
        }

        /// <summary>
        /// Maps the state-flags value to text, with -1 meaning absent. Bits are tested low to high,
        /// so the highest set bit wins. Example: 1 gives "Meeting", 3 gives "Received", 5 gives
        /// "Canceled", and 0 gives "NonMeeting".
        /// </summary>
        private static string GetMeetingStatus(long statusValue)
        {
            var result = "NonMeeting";

            if (statusValue == -1)
            {
                return result;
            }
            if ((statusValue & 1) == 1)
            {
                result = "Meeting";
            }
            if ((statusValue & 2) == 2)
            {
                result = "Received";
            }
            if ((statusValue & 4) == 4)
            {
                result = "Canceled";
            }

            return result;
        }

        /// <summary>
        /// Returns the first property's multi-value entries joined with ";", for example "A" and
        /// "B" become "A;B". No match, or a match with null MVEntries, gives an empty string. Every
        /// element must be a MapiNamedProperty, or the foreach cast throws.
        /// </summary>
        private static string GetNamedPropertyMvEntries(ICollection<MapiProperty> namedProperties, string nameId)
        {
            foreach (MapiNamedProperty namedProp in namedProperties)
            {
                if (namedProp.NameId != nameId)
                {
                    continue;
                }

                if (namedProp.MVEntries == null)
                {
                    break;
                }

                var catList = new string[namedProp.MVEntries.Count];
                namedProp.MVEntries.CopyTo(catList, 0);

                return String.Join(";", catList);
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds task data from the task view of the message. isTask is true only when
        /// MailStoreCat is Unknown; when false, delegation and ownership are both reported as
        /// "None". On failure it logs, records the exception and falls back to GetDefaultTaskData.
        /// </summary>
        private static void GetTaskData(MapiMessage message, DpsEmail doc, bool isTask)
        {
            #region Set the Task Meta Data
            try
            {
                var task = (MapiTask)message.ToMapiMessageItem();
                var users = task.Users;

                doc.TaskData = new Meta.Task
                {
                    ActualWork = task.ActualEffort,
                    CommonEndTime = MatchNamedDateTimeProperty(message.NamedProperties.Values, CommonEnd),
                    CommonStartTime = MatchNamedDateTimeProperty(message.NamedProperties.Values, CommonStart),
                    Companies = GetNamedPropertyMvEntries(message.NamedProperties.Values, Companies),
                    DelegationState = MapDelegationState(task.State, isTask),
                    Delegator = users.Delegator ?? string.Empty,
                    Owner = users.Owner ?? string.Empty,
                    Ownership = MapOwnershipState(users.Ownership, isTask),
                    DueDate = task.DueDate.ToValidatedUniversalTime(),
                    StartDate = task.StartDate.ToValidatedUniversalTime(),
                    Status = task.Status.ToString(),
                    PercentComplete = task.PercentComplete,
                    IsTaskCompleted = task.Flags.HasFlag(MapiTaskFlags.IsTaskFlagComplete),
                    IsTeamTask = MatchNamedBooleanProperty(message.NamedProperties.Values, TeamTask),
                    TotalWork = task.EstimatedEffort
                };
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to retrieve Task content for message {message.DisplayName}. {ex}");
                doc.Exceptions.Add(new ContentExtractonException("Failed to retrieve Task content for message.", ex));
                GetDefaultTaskData(message, doc);
            }
            #endregion
        }

        /// <summary>
        /// Adds one MD5 to doc.AttachmentMd5Hashes for each attachment that yields data, in
        /// attachment order. An embedded message is built into its own document with metadata and,
        /// when required, content; it is hashed by the expander, and its Md5 is used. A linked file
        /// is hashed from disk when it exists, and other attachments from their deflated bytes. A
        /// failure on one attachment is recorded and the loop moves on.
        /// </summary>
        private static void HashAttachments(DpsEmail doc, ExpanderBase expander, MapiMessage message)
        {
            // we might need to create a MD5 hash for each Attachment inside the Outlook email
            var provider = new DefaultHashProvider() { Algos = HashAlgorithms.Md5 };
            foreach (var attachment in message.Attachments)
            {
                try
                {
                    // if attachment is a MapiMessage then process the embedded email
                    MapiMessage embeddedOlmsg = AsposePstUtil.GetEmbeddedMessage(attachment);
                    if (embeddedOlmsg != null)
                    {
                        // Embedded messages whose class is in the filter add no hash, just as
                        // IsValidFileAttachment leaves them out of the display list.
                        if (expander.PstExpanderOptions.PstMessageClassFilter.Contains(embeddedOlmsg.MessageClass ?? string.Empty))
                        {
                            continue;
                        }

                        var embeddedMessage = doc.NewEmbeddedMessageAttachment(String.Empty, 0, GetMessageSize(embeddedOlmsg), string.Empty);
                        SetMessageMetadata(embeddedMessage, expander, embeddedOlmsg);
                        if (expander.ContentRequired())
                        {
                            SetContent(embeddedMessage, expander, embeddedOlmsg);
                        }

                        expander.HashMailItem(embeddedMessage);

                        doc.AttachmentMd5Hashes.Add(embeddedMessage.Md5);
                    }

                    if (IsLinkedAttachment(attachment))
                    {
                        var filePath = PathFromLinkedAttachment(attachment);
                        // A linked file missing from disk is skipped without an exception, so it
                        // adds no hash.
                        if (!File.Exists(filePath))
                        {
                            continue;
                        }

                        provider.HashFile(filePath);
                        doc.AttachmentMd5Hashes.Add(provider.Md5Hash);

                        continue;
                    }

                    byte[] nativeData = AsposePstUtil.DeflateAttachment(attachment);
                    // Null or empty bytes add no hash.
                    if (nativeData.IsNullOrEmpty())
                    {
                        continue;
                    }

                    provider.HashBytes(nativeData);
                    doc.AttachmentMd5Hashes.Add(provider.Md5Hash);
                }
                catch (Exception ex)
                {
                    Log.Warning($"Failed to incorporate attachment content of {message.DisplayName} into the email hash. Standard email hashing will still be applied: {ex}");
                    doc.Exceptions.Add(new HashingException("Failed to incorporate attachment content into the email hash. Standard email hashing will still be applied.", ex));
                }                
            }
        }

        /// <summary>
        /// When the message has attachments and AttContent is among the required hash fields, the
        /// attachment hashes are collected before the expander hashes the item. Otherwise only the
        /// item is hashed. Any exception is recorded as a HashingException instead of propagating.
        /// </summary>
        private static void HashMailItem(DpsEmail doc, ExpanderBase expander, MapiMessage message)
        {
            try
            {
                if ((message.Attachments.Count > 0) && ((expander.RequiredMailHashFields & MailHashFlags.AttContent) == MailHashFlags.AttContent))
                {
                    HashAttachments(doc, expander, message);
                    expander.HashMailItem(doc);
                }
                else
                {
                    expander.HashMailItem(doc);
                }
            }
            catch (Exception ex)
            {
                doc.Exceptions.Add(new HashingException(ex.Message, ex));
            }
        }

        /// <summary>
        /// True only for AttachEmbeddedMessage; GetEmbeddedMessage uses it to decide whether to
        /// parse the attachment bytes.
        /// </summary>
        private static bool IsEmbeddedMessage(MapiAttachment attachment)
        {
            return GetAttachMethod(attachment) == AttachMethod.AttachEmbeddedMessage;
        }

        /// <summary>
        /// All three by-reference methods count as linked; every other method, including
        /// NoAttachment, does not.
        /// </summary>
        private static bool IsLinkedAttachment(MapiAttachment attachment)
        {
            AttachMethod method = GetAttachMethod(attachment);
            return method == AttachMethod.AttachByReference ||
                method == AttachMethod.AttachByReferenceResolve ||
                method == AttachMethod.AttachByReferenceOnly;
        }

        /// <summary>
        /// False for non-linked attachments; for linked ones, true when the path from
        /// PathFromLinkedAttachment does not exist on disk at call time.
        /// </summary>
        private static bool IsMissingLinkedAttachment(MapiAttachment attachment)
        {
            if (!IsLinkedAttachment(attachment))
            {
                return false;
            }

            return !File.Exists(PathFromLinkedAttachment(attachment));
        }

        /// <summary>
        /// Text for the task's delegation state. AssigneeSent and Unsent both give "Owned";
        /// unlisted states and non-task items give "None".
        /// </summary>
        private static string MapDelegationState(MapiTaskState taskState, bool isTask)
        {
            if (!isTask)
            {
                return "None";
            }

            switch (taskState)
            {
                case MapiTaskState.AssigneeSent:
                case MapiTaskState.Unsent:
                    return "Owned";
                case MapiTaskState.Accepted:
                    return "Accepted";
                case MapiTaskState.Declined:
                    return "Declined";
                case MapiTaskState.NoMatch:
                    return "NoMatch";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Text for task ownership: AssignerOwned gives "New", Delegated gives "Delegated", Mine
        /// gives "Own"; anything else, or a non-task item, gives "None".
        /// </summary>
        private static string MapOwnershipState(MapiTaskOwnership ownership, bool isTask)
        {
            if (!isTask) {
                return "None";
            }

            switch (ownership)
            {
                case MapiTaskOwnership.AssignerOwned:
                    return "New";
                case MapiTaskOwnership.Delegated:
                    return "Delegated";
                case MapiTaskOwnership.Mine:
                    return "Own";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Returns false when the named property is absent, so a missing flag reads as not set.
        /// </summary>
        private static bool MatchNamedBooleanProperty(ICollection<MapiProperty> namedProperties, string nameId)
        {
            var namedProp = MatchProperty(namedProperties, nameId);

            return namedProp != null && namedProp.GetBoolean();
        }

        /// <summary>
        /// A missing property gives the default DateTime, the same value the default data builders
        /// use for empty dates.
        /// </summary>
        private static DateTime MatchNamedDateTimeProperty(ICollection<MapiProperty> namedProperties, string nameId)
        {
            var namedProp = MatchProperty(namedProperties, nameId);

            if (namedProp != null)
            {
                return namedProp.GetDateTime().ToValidatedUniversalTime();
            }

            return new DateTime();
        }

        /// <summary>
        /// A missing property gives -1, so a real value of 0 stays distinct from absent.
        /// </summary>
        private static int MatchNamedIntProperty(ICollection<MapiProperty> namedProperties, string nameId)
        {
            var namedProp = MatchProperty(namedProperties, nameId);

            if (namedProp != null)
            {
                return namedProp.GetInt32();
            }

            return -1;
        }

        /// <summary>
        /// A missing property gives -1, the value GetMeetingStatus treats as no status.
        /// </summary>
        private static long MatchNamedLongProperty(ICollection<MapiProperty> namedProperties, string nameId)
        {
            var namedProp = MatchProperty(namedProperties, nameId);

            if (namedProp == null)
            {
                return -1;
            }

            return namedProp.GetLong();
        }

        /// <summary>
        /// A missing property gives an empty string, never null.
        /// </summary>
        private static string MatchNamedStringProperty(ICollection<MapiProperty> namedProperties, string nameId)
        {
            var namedProp = MatchProperty(namedProperties, nameId);
            if (namedProp != null)
            {
                return namedProp.GetString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first property whose NameId equals nameId exactly, or null. Cast throws if
        /// the collection holds an element that is not a MapiNamedProperty.
        /// </summary>
        private static MapiNamedProperty MatchProperty(ICollection<MapiProperty> namedProperties, string nameId)
        {
            return namedProperties.Cast<MapiNamedProperty>().FirstOrDefault(namedProp => namedProp.NameId == nameId);
        }

        /// <summary>
        /// Prefers the long pathname and uses the short one only when the long one is blank; the
        /// result can be empty, and File.Exists then returns false.
        /// </summary>
        private static string PathFromLinkedAttachment(MapiAttachment attachment)
        {
            var value = GetAttachmentLongPathname(attachment);
            if (string.IsNullOrWhiteSpace(value))
            {
                return GetAttachmentPathname(attachment);
            }

            return value;
        }

        /// <summary>
        /// Sorts recipients into attendee lists: To goes to Required, CC to Optional and BCC to
        /// Resources; other recipient types are dropped. The three lists must already exist, which
        /// the default and appointment data builders are expected to provide.
        /// </summary>
        private static void SetAppointmentAttendees(DpsEmail doc, MapiMessage message)
        {
            foreach (var recip in message.Recipients)
            {
                switch (recip.RecipientType)
                {
                    case MapiRecipientType.MAPI_TO: // Required
                        doc.AppointmentData.Required.Add(AddressEntryFromRecipient(recip));
                        break;
                    case MapiRecipientType.MAPI_CC: // Optional
                        doc.AppointmentData.Optional.Add(AddressEntryFromRecipient(recip));
                        break;
                    case MapiRecipientType.MAPI_BCC: // Resource
                        doc.AppointmentData.Resources.Add(AddressEntryFromRecipient(recip));
                        break;
                }
            }
        }

        /// <summary>
        /// Joins with ";" the names of the attachments that IsValidFileAttachment accepts. The
        /// index passed for naming is the position among all attachments, so TNEF numbering counts
        /// rejected ones too. Example: attachment 0 is a filtered inline image and attachment 1 an
        /// untitled TNEF, giving "ATT00002.ms-tnef". With no accepted attachments
        /// DisplayAttachments is left unchanged.
        /// </summary>
        private static void SetAttachmentDisplayNames(DpsEmail doc, ExpanderBase expander, MapiMessage message)
        {
            var attachList = new List<string>();
            // Image sources are parsed from the HTML body once and reused for every attachment's
            // inline-image check.
            var imgList = MailUtil.LoadImageSourcesFromHtml(message.BodyHtml);

            for (int attachCount = 0; attachCount < message.Attachments.Count; attachCount++)
            {
                MapiAttachment attachment = message.Attachments[attachCount];

                if (IsValidFileAttachment(message, expander, attachment, imgList))
                {
                    attachList.Add(GetAttachmentName(attachment, attachCount));
                }

            }

            if (attachList.Count > 0)
            {
                doc.DisplayAttachments = string.Join(";", attachList.ToArray());
            }
        }

        /// <summary>
        /// Fills doc.Content through a cascade in which each step runs only while content is still
        /// empty. When conversion is favoured, HTML is tried first, when the body type is HTML or
        /// the message has both HTML and RTF, and then RTF for an RTF body. After that come plain
        /// text, any RTF, and any HTML. HasValidContent reports whether anything was produced.
        /// </summary>
        private static void SetContent(DpsEmail doc, ExpanderBase expander, MapiMessage message)
        {
            // Conversion is favoured when the option for this expander kind is on: MIME, MSG, or
            // PST and PST item. Only when none of these applies does the ANSI option decide, using
            // whether the parent store is ANSI.
            var useRtfToGenerateBodyConversion = false;
            if (expander.PstExpanderOptions.PstFavorContentConversionForMime && (expander is MimeFileExpander))
            {
                useRtfToGenerateBodyConversion = true;
            }
            else if (expander.PstExpanderOptions.PstFavorContentConversionForMsg && (expander is MsgFileExpander))
            {
                useRtfToGenerateBodyConversion = true;
            }
            else
            {
                if (expander.PstExpanderOptions.PstFavorContentConversionForPst && ((expander is PstExpander) || (expander is PstItemExpander)))
                {
                    useRtfToGenerateBodyConversion = true;
                }
                else if (expander.PstExpanderOptions.PstFavorContentConversionForAnsi)
                {
                    useRtfToGenerateBodyConversion = doc.IsParentStoreAnsi;
                }
            }

            // Content is cleared first so that content left from an earlier run cannot stop the
            // cascade below.
            doc.Content = string.Empty;

            if (useRtfToGenerateBodyConversion)
            {
                if (string.IsNullOrEmpty(doc.Content))
                {
                    if ((message.BodyType == BodyContentType.Html) || (message.HasHtml() && message.HasRtf()))
                    {
                        // The type override is set before each ExtractContent call and keeps the
                        // last value set, so it matches whichever source finally produced the
                        // content.
                        doc.DtSearchFileTypeOverride = TypeId.it_HTML;
                        var htmlBytes = message.GetHtmlByteArrayForExtraction();
                        expander.ExtractContent(doc, htmlBytes, true);
                    }
                }

                if (string.IsNullOrEmpty(doc.Content))
                {
                    if (message.BodyType == BodyContentType.Rtf)
                    {
                        doc.DtSearchFileTypeOverride = TypeId.it_RTF;
                        var rtfBytes = message.GetRtfByteArrayForExtraction();
                        expander.ExtractContent(doc, rtfBytes, true);
                    }
                }
            }

            if (string.IsNullOrEmpty(doc.Content))
            {
                if (message.HasPlainText())
                {
                    // The HTML body is passed alongside the plain text only when the message has
                    // HTML; otherwise an empty string goes in its place.
                    var htmlOverride = message.HasHtml() ? message.BodyHtml : string.Empty;
                    PstUtil.SetContentFromTextBody(doc, message.Body, htmlOverride, expander.EmailHashingVersion);
                }
            }

            if (string.IsNullOrEmpty(doc.Content))
            {
                if (message.HasRtf())
                {
                    doc.DtSearchFileTypeOverride = TypeId.it_RTF;
                    var rtfBytes = message.GetRtfByteArrayForExtraction();
                    expander.ExtractContent(doc, rtfBytes, true);
                }
            }

            if (string.IsNullOrEmpty(doc.Content))
            {
                if (message.HasHtml())
                {
                    doc.DtSearchFileTypeOverride = TypeId.it_HTML;
                    var htmlBytes = message.GetHtmlByteArrayForExtraction();
                    expander.ExtractContent(doc, htmlBytes, true);
                }
            }

            // Empty content is normalised to an empty string with size 0, so later code never sees
            // null content.
            if (string.IsNullOrEmpty(doc.Content))
            {
                doc.Content = string.Empty;
                doc.ContentSize = 0;
                doc.HasValidContent = false;
            }
            else
            {
                doc.HasValidContent = true;
            }
        }

        /// <summary>
        /// Encodes the RTF body as UTF-16 when the string reports itself as Unicode, otherwise with
        /// the default encoding from Globals.
        /// </summary>
        private static byte[] GetRtfByteArrayForExtraction(this MapiMessage msg)
        {
            if (msg.BodyRtf.IsUnicode())
            {
                return Encoding.Unicode.GetBytes(msg.BodyRtf);
            }
            else
            {
                return IXVARO.EdaCommon.Globals.EncodingDefault.GetBytes(msg.BodyRtf);
            }
        }
        /// <summary>
        /// Picks a byte encoding for the HTML body. When the HTML shows UTF-8 and the meta-tag flag
        /// is set, it tries, in order, a Unicode-to-UTF-8 conversion that leaves the string
        /// unchanged, a UTF-8 round trip, then a UTF-16 round trip, and falls back to
        /// PstUtil.GetBytes. UTF-8 HTML without the flag goes straight to PstUtil.GetBytes.
        /// Otherwise UTF-16 or the default encoding is chosen, as for RTF.
        /// </summary>
        private static byte[] GetHtmlByteArrayForExtraction(this MapiMessage msg)
        {
            // proceed from best case scenario to worst case sace.  UTF8 first, because it is the smallest foot print of the character sets
            // and is likely to account for the majority of non ascii encoding schemes going forward.
            var hasUtf8 = msg.BodyHtml.IsHtmlUTF8Encoded(out var metaTagOverride);
            if (hasUtf8)
            {
                if (metaTagOverride)
                {
                    var converted = DpsStringExtensions.ConvertString(Encoding.Unicode, Encoding.UTF8, msg.BodyHtml);
                    if (msg.BodyHtml == converted)
                    {
                        return Encoding.UTF8.GetBytes(converted);
                    }
                    if (msg.BodyHtml == DpsStringExtensions.GetEncodedString(Encoding.UTF8, msg.BodyHtml)) // if can encode it as UTF8, use it
                    {
                        return Encoding.UTF8.GetBytes(msg.BodyHtml);
                    }
                    if (msg.BodyHtml == DpsStringExtensions.GetEncodedString(Encoding.Unicode, msg.BodyHtml)) // if can encode it as Unicode, use it
                    {
                        return Encoding.Unicode.GetBytes(msg.BodyHtml);
                    }
                    return PstUtil.GetBytes(msg.BodyHtml);
                }
                else
                {
                    return PstUtil.GetBytes(msg.BodyHtml);
                }
            }

            // fall back position...
            if (msg.BodyHtml.IsUnicode())
            {
                return Encoding.Unicode.GetBytes(msg.BodyHtml);
            }
            else
            {
                return IXVARO.EdaCommon.Globals.EncodingDefault.GetBytes(msg.BodyHtml);
            }
        }

        /// <summary>
        /// Sets doc.From from the sent-representing fields and records the actual sender as
        /// ProxySender when the two differ. Each side gets its SMTP or X400 address by parsing
        /// names when the address is blank and, for "EX" senders when parseForSmtp is on, by
        /// reading headers. FromDomain takes the first non-blank domain from representing SMTP,
        /// representing X400, sender SMTP, then sender X400.
        /// </summary>
        private static void SetFrom(DpsEmail doc, MapiMessage message, bool parseForSmtp)
        {
            var displayName = (message.SenderName ?? String.Empty).SanitizeMetadata();
            var smtpAddress = string.Empty;
            // Sender address properties are read in W, A, then plain order; the first present
            // wins, even if its value is empty.
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS_W))
            {
                smtpAddress = message.Properties[MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS_W].ToString().SanitizeMetadata();
            }
            else if (message.Properties.ContainsKey(MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS_A))
            {
                smtpAddress = message.Properties[MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS_A].ToString().SanitizeMetadata();
            }
            else if (message.Properties.ContainsKey(MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS))
            {
                smtpAddress = message.Properties[MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS].ToString().SanitizeMetadata();
            }
            var addressType = (message.SenderAddressType ?? string.Empty).SanitizeMetadata();

            // For some messages, the SmtpAddress can actually be blank.  To handle those cases, we need to use the X400 address, the value
            // of SenderEmailAddress in those cases.  When this happens, we remap the values correctly.
            if (string.IsNullOrWhiteSpace(smtpAddress))
            {
                // With no address stored, an SMTP-typed SenderName in "name <address>" form is
                // split into its two parts; an X400-looking SenderName is instead kept as the
                // address and the type switched to "EX".
                if (addressType == "SMTP")
                {
                    if (MailUtil.TryParseSmtp(message.SenderName, out var sender, out var address, false))
                    {
                        displayName = sender;
                        smtpAddress = address;
                    }
                    else if (MailUtil.IsX400(message.SenderName))
                    {
                        smtpAddress = message.SenderName.SanitizeMetadata();
                        addressType = "EX";
                    }
                }
                if (addressType == "EX")
                {
                    if (MailUtil.TryParseX400DisplayName(message.SenderName, out var sender))
                    {
                        displayName = sender;
                    }
                }
            }
            // For "EX" senders the address found so far is X400, so it is copied into x400Address
            // before header parsing may replace smtpAddress.
            var x400Address = (addressType == "EX" ? smtpAddress : string.Empty).SanitizeMetadata();

            if ((addressType == "EX") && parseForSmtp)
            {
                // Headers are tried in order Return-Path, ReturnPath, Sender, From; the first
                // non-empty value is parsed, and a parsed display name replaces the current one
                // only when it is not empty.
                var lookupKey = GetHeaderKey(message.Headers, "Return-Path");
                if (string.IsNullOrEmpty(lookupKey))
                {
                    lookupKey = GetHeaderKey(message.Headers, "ReturnPath");
                }
                var returnPath = string.IsNullOrEmpty(lookupKey) ? string.Empty : message.Headers[lookupKey];
                if (string.IsNullOrEmpty(returnPath))
                {
                    lookupKey = GetHeaderKey(message.Headers, "Sender");
                    returnPath = string.IsNullOrEmpty(lookupKey) ? string.Empty : message.Headers[lookupKey];
                    if (string.IsNullOrEmpty(returnPath))
                    {
                        lookupKey = GetHeaderKey(message.Headers, "From");
                        returnPath = string.IsNullOrEmpty(lookupKey) ? string.Empty : message.Headers[lookupKey];
                    }
                }
                if (!string.IsNullOrEmpty(returnPath))
                {
                    if (MailUtil.TryParseSmtp(returnPath, out var sender, out var address, true))
                    {
                        smtpAddress = address;
                        if (!String.IsNullOrEmpty(sender))
                        {
                            displayName = sender;
                        }
                    }
                }
            }

            // The representing side starts from the sender's values whenever the message has no
            // representing name or address.
            var representingDisplayName = (message.SentRepresentingName ?? displayName).SanitizeMetadata();
            var representingSmtpAddress = (message.SentRepresentingEmailAddress ?? smtpAddress).SanitizeMetadata();
            var representingAddressType = (message.SentRepresentingAddressType ?? string.Empty).SanitizeMetadata();

            // For some messages, the SmtpAddress can actually be blank.  To handle those cases, we need to use the X400 address, the value
            // of SenderEmailAddress in those cases.  When this happens, we remap the values correctly.
            if (string.IsNullOrWhiteSpace(message.SentRepresentingEmailAddress) && !string.IsNullOrWhiteSpace(message.SentRepresentingName))
            {
                if (representingAddressType == "SMTP")
                {
                    if (MailUtil.TryParseSmtp(message.SentRepresentingName, out var sender, out var address, false))
                    {
                        representingDisplayName = sender;
                        representingSmtpAddress = address;
                    }
                    else if (MailUtil.IsX400(message.SentRepresentingName))
                    {
                        representingSmtpAddress = message.SentRepresentingName.SanitizeMetadata();
                        representingAddressType = "EX";
                    }
                }
                if (representingAddressType == "EX")
                {
                    if (MailUtil.TryParseX400DisplayName(message.SentRepresentingName, out var sender))
                    {
                        representingDisplayName = sender;
                    }
                }
            }
            var representingX400Address = (representingAddressType == "EX" ? representingSmtpAddress : string.Empty).SanitizeMetadata();

            if ((representingAddressType == "EX") && parseForSmtp)
            {
                // The representing side consults only the From header.
                var lookupKey = GetHeaderKey(message.Headers, "From");
                var senderRepresenting = string.IsNullOrEmpty(lookupKey) ? string.Empty : message.Headers[lookupKey];
                if (!string.IsNullOrEmpty(senderRepresenting))
                {
                    if (MailUtil.TryParseSmtp(senderRepresenting, out var sender, out var address, true))
                    {
                        representingSmtpAddress = address;
                        if (!String.IsNullOrEmpty(sender))
                        {
                            representingDisplayName = sender;
                        }
                    }
                }
            }

            // Domains are taken before duplicate addresses are blanked below, so an address equal
            // to a display name still supplies FromDomain.
            doc.FromDomain = MailUtil.DomainFromAddress(representingSmtpAddress);
            if (string.IsNullOrWhiteSpace(doc.FromDomain))
            {
                doc.FromDomain = MailUtil.DomainFromAddress(representingX400Address);
            }
            if (string.IsNullOrWhiteSpace(doc.FromDomain))
            {
                doc.FromDomain = MailUtil.DomainFromAddress(smtpAddress);
            }
            if (string.IsNullOrWhiteSpace(doc.FromDomain))
            {
                doc.FromDomain = MailUtil.DomainFromAddress(x400Address);
            }

            // Any address equal to its display name is blanked, as in AddressEntryFromRecipient,
            // so From never stores the same text twice.
            if (displayName == smtpAddress)
            {
                smtpAddress = string.Empty;
            }
            if (displayName == x400Address)
            {
                x400Address = string.Empty;
            }
            if (representingDisplayName == representingSmtpAddress)
            {
                representingSmtpAddress = string.Empty;
            }
            if (representingDisplayName == representingX400Address)
            {
                representingX400Address = string.Empty;
            }

            doc.From.DisplayName = representingDisplayName;
            doc.From.X400Address = representingX400Address;
            doc.From.SmtpAdress = representingSmtpAddress;

            // Example: a delegate sends on behalf of a manager, so From holds the manager and
            // ProxySender the delegate; name and SMTP are compared ignoring case.
            if (!representingDisplayName.Equals(displayName, StringComparison.CurrentCultureIgnoreCase)
                || !representingSmtpAddress.Equals(smtpAddress, StringComparison.CurrentCultureIgnoreCase))
            {
                doc.From.ProxySender = new AddressEntry { DisplayName = displayName, X400Address = x400Address, SmtpAdress = smtpAddress };
            }
        }

        /// <summary>
        /// Fills all message-level metadata in a fixed order. Item data comes first, then sender,
        /// recipients or attendees, and attachment names last. Each item-kind block either reads
        /// real data or writes defaults, so every data object on doc is non-null afterwards. The
        /// order matters where a later step reads an earlier one: the attendee and organizer
        /// assignments need appointment data, and the organizer copies From.
        /// </summary>
        private static void SetMessageMetadata(DpsEmail doc, ExpanderBase expander, MapiMessage message)
        {
            doc.AppliedProcesses |= SubProcessFlags.Identify;

            // Only non-loose items get a type assigned here: MIME category items become
            // InternetMessageMime, all others MsOutlookMessage, and the description and MIME type
            // come from identifying that type.
            if (!doc.FileCat.IsLooseEmail())
            {
                doc.FileType = doc.FileCat == FileCategory.MailFileMime ? WellKnownFileType.InternetMessageMime : WellKnownFileType.MsOutlookMessage;
                FileTypeIdentificationResult fileIdent = FileIdentificationFactory.CreateFileIdentificationProvider().IdentifyFileType(doc.FileType);
                doc.FileTypeDesc = fileIdent.FileTypeDescription;
                doc.MimeType = fileIdent.MimeType;
            }

            if (string.IsNullOrWhiteSpace(doc.MessageClass)) 
            {
                doc.MessageClass = message.MessageClass?.ToUpperInvariant() ?? string.Empty;
            }

            doc.Subject = (message.Subject ?? string.Empty).Trim().SanitizeMetadata();
            doc.SubjectPrefix = (message.SubjectPrefix ?? string.Empty).SanitizeMetadata();

            SetPstItemMetadata(doc, message);

            // A size already set by the caller is kept; otherwise the stored or estimated size
            // from GetMessageSize is used.
            if (doc.Size == 0)
            {
                doc.Size = GetMessageSize(message);
            }
            doc.IntMsgId = message.InternetMessageId ?? string.Empty;
            doc.ConversationTopic = message.ConversationTopic ?? string.Empty;
            doc.MessageHeaders = message.TransportMessageHeaders ?? string.Empty;
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_CONVERSATION_INDEX))
            {
                doc.ConversationIndex = message.Properties[MapiPropertyTag.PR_CONVERSATION_INDEX].ToString();
            }
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED))
            {
                doc.DeliveryReceipt = message.Properties[MapiPropertyTag.PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED].GetBoolean();
            }
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_READ_RECEIPT_REQUESTED))
            {
                doc.ReadReciept = message.Properties[MapiPropertyTag.PR_READ_RECEIPT_REQUESTED].GetBoolean();
            }
            // Dates equal to Outlook's null date are treated as empty by SanitizeDateTime.
            doc.Sent = message.ClientSubmitTime.SanitizeDateTime(false, PstUtil.OutlookNullDateTime);
            doc.Received = message.DeliveryTime.SanitizeDateTime(false, PstUtil.OutlookNullDateTime);
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_CONVERSATION_INDEX))
            {
                doc.ConversationIndex = message.Properties[MapiPropertyTag.PR_CONVERSATION_INDEX].ToString();
            }
            if (message.Properties.ContainsKey(PrIconIndex))
            {
                doc.IconIndex = message.Properties[PrIconIndex].GetLong();
            }

            var created = message.GetPropertyDateTime(MapiPropertyTag.PR_CREATION_TIME) ?? DateTime.MinValue;
            var procDate = message.GetPropertyDateTime(MapiPropertyTag.PR_LAST_MODIFICATION_TIME) ?? DateTime.MinValue;

            // When the creation and modification dates cannot be applied, the sent date is used
            // for both instead.
            if (!doc.UpdateDates(created, procDate, DocDateSource.LastProcDate, false, PstUtil.OutlookNullDateTime))
            {
                doc.UpdateDates(doc.Sent, doc.Sent, DocDateSource.LastProcDate);
            }

            if (message.Properties.ContainsKey(MapiPropertyTag.PR_LAST_MODIFIER_NAME_W))
            {
                doc.LastAuthor = message.Properties[MapiPropertyTag.PR_LAST_MODIFIER_NAME_W].ToString();
            }

            if (message.Properties.ContainsKey(MapiPropertyTag.PR_MESSAGE_CODEPAGE))
            {
                doc.MessageCodePage = message.Properties[MapiPropertyTag.PR_MESSAGE_CODEPAGE].GetLong();
            }

            // Categories come from the "Keywords" named property, joined with ";", and Keywords
            // repeats the same value.
            doc.Categories = GetNamedPropertyMvEntries(message.NamedProperties.Values, "Keywords");
            doc.Keywords = doc.Categories;

            // Importance defaults to 3 when the property is missing; otherwise the stored integer
            // is used unchanged.
            doc.Importance = 3;
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_IMPORTANCE))
            {
                doc.Importance = message.Properties[MapiPropertyTag.PR_IMPORTANCE].GetInt32();
            }

            // Sensitivity is 3 when missing or stored as 0, and otherwise the stored value minus
            // one, so a stored 2 becomes 1.
            if (!message.Properties.ContainsKey(MapiPropertyTag.PR_SENSITIVITY))
            {
                doc.Sensitivity = 3;
            }
            else if (message.Properties[MapiPropertyTag.PR_SENSITIVITY].GetInt32() == 0)
            {
                doc.Sensitivity = 3;
            }
            else
            {
                doc.Sensitivity = message.Properties[MapiPropertyTag.PR_SENSITIVITY].GetInt32() - 1;
            }

            // Flag status 1 maps to Complete and 2 to Marked; any other value, or no property,
            // leaves an empty string.
            doc.FlagStatus = string.Empty;
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_FLAG_STATUS))
            {
                if (message.Properties[MapiPropertyTag.PR_FLAG_STATUS].GetInt32() == 1)
                {
                    doc.FlagStatus = FlagStatus.Complete.ToString();
                }
                if (message.Properties[MapiPropertyTag.PR_FLAG_STATUS].GetInt32() == 2)
                {
                    doc.FlagStatus = FlagStatus.Marked.ToString();
                }
            }
            doc.IsPrivate = MatchNamedBooleanProperty(message.NamedProperties.Values, Private);
            // Label is -1 when the color property is absent.
            doc.Label = MatchNamedIntProperty(message.NamedProperties.Values, ApptColor);

            doc.LastVerbExecuted = "None";
            if (message.Properties.ContainsKey(PrLastVerbExecuted))
            {
                doc.LastVerbExecuted = PstUtil.MapLastVerbExecuted(message.Properties[PrLastVerbExecuted].GetLong());
            }

            doc.LastVerbExecutionTime = new DateTime();
            if (message.Properties.ContainsKey(MapiPropertyTag.PR_LAST_VERB_EXECUTION_TIME))
            {
                doc.LastVerbExecutionTime = message.Properties[MapiPropertyTag.PR_LAST_VERB_EXECUTION_TIME].GetDateTime().ToValidatedUniversalTime();
            }

            doc.FlagDueBy = MatchNamedDateTimeProperty(message.NamedProperties.Values, ReminderNextTime);

            if (doc.IsAppointment())
            {
                GetAppointmentData(message, doc);
            }
            else
            {
                GetDefaultAppointmentData(doc);
            }

            if (doc.MessageClassMapping == MessageClassMappings.Contact)
            {
                GetContactData(message, doc);
            }
            else
            {
                GetDefaultContactData(doc);
            }

            if (doc.MessageClassMapping == MessageClassMappings.Journal)
            {
                GetJournalData(message, doc);
            }
            else
            {
                GetDefaultJournalData(doc);
            }

            if (doc.MessageClassMapping == MessageClassMappings.Task)
            {
                // Only documents with an Unknown mail-store category are treated as real tasks for
                // delegation and ownership mapping.
                GetTaskData(message, doc, doc.MailStoreCat == FileCategory.Unknown);
            }
            else
            {
                GetDefaultTaskData(message, doc);
            }

            if (doc.MessageClassMapping == MessageClassMappings.DistributionList)
            {
                GetDistributionListData(message, doc);
            }
            else
            {
                doc.DistributionList = new List<DistributionListMember>();
            }

            // A follow-up flag request replaces the TaskData set just above, even for a task item.
            if (!string.IsNullOrEmpty(FollowUpManager.GetOptions(message).FlagRequest))
            {
                GetFollowupTaskData(message, doc);
            }

            // The sender is resolved before the appointment branch below copies doc.From into the
            // organizer.
            SetFrom(doc, message, expander.ParseHeadersForSmtpAddresses);

            // Appointments and meeting requests place recipients in attendee lists rather than in
            // To, Cc and Bcc.
            if (doc.MessageClassMapping == MessageClassMappings.Appointment || doc.MessageClassMapping == MessageClassMappings.MeetingRequest)
            {
                doc.AppointmentData.Organizer = doc.From;
                SetAppointmentAttendees(doc, message);
            }
            else
            {    
                SetMessageRecipients(doc, message, expander.ParseHeadersForSmtpAddresses);
            }

            // Attachment names are set last; they depend only on the message and expander, not on
            // the fields above.
            SetAttachmentDisplayNames(doc, expander, message);
        }

        /// <summary>
        /// Adds each recipient to To, Cc or Bcc; MAPI_P1 recipients also go to To, and other types
        /// are dropped. A list is marked for header parsing when it holds an "EX" recipient and
        /// parseForSmtp is on; that list then gets blank SMTP addresses filled from the matching
        /// header. The AddressType test here uses the raw value and is case-sensitive.
        /// </summary>
        private static void SetMessageRecipients(DpsEmail doc, MapiMessage message, bool parseForSmtp)
        {
            var toExNeedsParsing = false;
            var ccExNeedsParsing = false;
            var bccExNeedsParsing = false;
            foreach (var recip in message.Recipients)
            {
                switch (recip.RecipientType)
                {
                    case MapiRecipientType.MAPI_CC:
                        doc.Cc.Add(AddressEntryFromRecipient(recip));
                        if ((recip.AddressType == "EX") && parseForSmtp)
                        {
                            ccExNeedsParsing = true;
                        }
                        break;
                    case MapiRecipientType.MAPI_BCC:
                        doc.Bcc.Add(AddressEntryFromRecipient(recip));
                        if ((recip.AddressType == "EX") && parseForSmtp)
                        {
                            bccExNeedsParsing = true;
                        }
                        break;
                    case MapiRecipientType.MAPI_TO:
                    case MapiRecipientType.MAPI_P1:
                        doc.To.Add(AddressEntryFromRecipient(recip));
                        if ((recip.AddressType == "EX") && parseForSmtp)
                        {
                            toExNeedsParsing = true;
                        }
                        break;
                }
            }

            if (toExNeedsParsing)
            {
                SearchForRecipientSmtpAddresses(doc.To, message.Headers, MapiRecipientType.MAPI_TO);
            }
            if (ccExNeedsParsing)
            {
                SearchForRecipientSmtpAddresses(doc.Cc, message.Headers, MapiRecipientType.MAPI_CC);
            }
            if (bccExNeedsParsing)
            {
                SearchForRecipientSmtpAddresses(doc.Bcc, message.Headers, MapiRecipientType.MAPI_BCC);
            }
        }

        /// <summary>
        /// Fills blank SMTP addresses in one list from the to, cc or bcc header, chosen by
        /// recipient type with To as the default. The header value is split on commas. The first
        /// entry whose parsed display name equals the entry's display name exactly supplies the
        /// address. Entries that already have an SMTP address are left as they are.
        /// </summary>
        private static void SearchForRecipientSmtpAddresses(AddressEntryList addresses, HeaderCollection headers, MapiRecipientType recipientType)
        {
            var type = recipientType switch
            {
                MapiRecipientType.MAPI_CC => "cc",
                MapiRecipientType.MAPI_BCC => "bcc",
                _ => "to",
            };
            var lookupKey = GetHeaderKey(headers, type);
            // A missing header yields a null value and the method returns without changing any
            // entry.
            var recipients = headers[lookupKey]?.Split(',');
            if ((recipients == null) || recipients.Length == 0)
            {
                return;
            }

            foreach (AddressEntry addr in addresses)
            {
                if (string.IsNullOrEmpty(addr.SmtpAdress))
                {
                    foreach (var recip in recipients)
                    {
                        if (MailUtil.TryParseSmtp(recip, out var sender, out var address, true))
                        {
                            if (sender == addr.DisplayName)
                            {
                                addr.SmtpAdress = address;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the header key that matches testKey while ignoring case, in the current culture,
        /// and returns it with its stored casing so it can index the collection. Example: testKey
        /// "Return-Path" against a stored "return-path" returns "return-path". Returns an empty
        /// string when no key matches.
        /// </summary>
        private static string GetHeaderKey(HeaderCollection headers, string testKey)
        {
            if (!headers.Keys.Contains(testKey, StringComparer.CurrentCultureIgnoreCase))
            {
                return string.Empty;
            }

            var result = string.Empty;
            foreach (var key in headers.Keys)
            {
                if (key.Equals(testKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    result = key;
                    break;
                }
            }

            return result;
        }
    }
}
