/*
 * Converts Outlook messages and their attachments, as read through the Independentsoft MSG and PST
 * types, into the DpsEmail and DpsDocument records. SubProcessMessage is the entry point for one
 * message and fills the record in a fixed order. It first sets the message class and runs S/MIME
 * preprocessing. It then runs SetMessageMetadata, which fills sender, recipients, attendees and
 * attachment names, then SetContent, then HashMailItem. It finishes by adding or dropping content
 * headers. Attachment bytes all pass through DeflateAttachment, which unpacks OLE and OleData.mso
 * payloads. Most steps record failures in doc.Exceptions instead of throwing, so that one bad
 * field or attachment does not stop the rest of the message.
 */
using IXVARO.Dps.Compound;
using IXVARO.Dps.Content;
using IXVARO.Dps.FormatHelpers;
using System;
using VELMELIA.GenUtils.Extensions;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Independentsoft.Msg;
using dtSearch.Engine;
using Aspose.Email.Mapi;
using IXVARO.Dps.Hashing;
using IXVARO.Dps.Mail.Meta;
using IXVARO.Dps.Mail.Mime;
using Chilkat;
using IXVARO.FileIdentification;
using IXVARO.EdaCommon;

namespace IXVARO.Dps.Mail.Outlook
{
    /// <summary>
    /// Stateless helpers; the only shared state is the two static fields below, which every call
    /// reads but none writes.
    /// </summary>
    static class PstNetPstUtil
    {
        /// <summary>
        /// Key passed to Chilkat's UnlockComponent in SearchForRecipientSmtpAddresses before any
        /// headers are loaded into a Chilkat.Mime object.
        /// </summary>
        static string ChilkatBundleKey = "CHILKAT-UNLOCK-CODE-PLACEHOLDER";

        /// <summary>
        /// PST table tag read by SetPstItemMetadata; when the item's table has this entry, its
        /// string value replaces the InReplyToId that SetMessageMetadata took from the MSG message.
        /// </summary>
        static readonly Independentsoft.Pst.PropertyTag InReplyToIdTag = new Independentsoft.Pst.PropertyTag(0x1042, Independentsoft.Pst.PropertyType.String8);

        /// <summary>
        /// Builds an AddressEntry in which an address that only repeats the display name is
        /// blanked, so it is not shown twice.
        /// </summary>
        public static AddressEntry AddressEntryFromRecipient(Recipient r)
        {
            var displayName = r.DisplayName ?? string.Empty;
            var smtp = r.SmtpAddress ?? string.Empty;
            var x400 = r.EmailAddress ?? string.Empty;

            if (string.IsNullOrEmpty(smtp) && !MailUtil.IsX400(x400))
            {
                smtp = x400;
                x400 = string.Empty;
            }

            // Runs after the swap above, so a display name equal to the moved address still clears
            // it.
            if (displayName == smtp)
                smtp = string.Empty;
            if (displayName == x400)
                x400 = string.Empty;

            return new AddressEntry
            {
                DisplayName = displayName,
                X400Address = x400,
                SmtpAdress = smtp
            };
        }

        /// <summary>
        /// Returns the usable bytes of an attachment. Any failure is rethrown as
        /// BufferAccessException, which TryDeflateAttachment catches and records.
        /// </summary>
        public static byte[] DeflateAttachment(Attachment att)
        {
            try
            {
                // OLE attachments are unpacked from their storage into a stream. ToArray hands
                // back only the data that was written.
                if (att.Method == AttachmentMethod.Ole)
                {
                    using (var memStream = new MemoryStream())
                    {
                        // DataObject is preferred and Data is the fallback when DataObject is
                        // null.
                        OleAttachmentUtil.ExtractOleAttachment(att.DataObjectStorage, att.DataObject ?? att.Data, memStream);
                        return memStream.ToArray();
                    }
                }

                // An OleData.mso attachment wraps another file. When OleDataMso.TryConvert
                // succeeds the inner file's bytes are returned; otherwise the raw attachment bytes
                // are returned unchanged.
                if ((att.FileName ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
                {
                    using (var memStream = new MemoryStream(att.Data))
                    {
                        EmbeddedFile embed;
                        if (OleDataMso.TryConvert(memStream, out embed))
                            return embed.Data;
                        return att.Data;
                    }
                }

                // Embedded messages, linked attachments and ordinary files all return Data here;
                // HashAttachments handles linked files separately through their path.
                return att.Data;
            }
            catch (Exception e)
            {
                throw new BufferAccessException("Exception occurred retrieving attachment data/buffer.", e);
            }
        }

        /// <summary>
        /// Writes the attachment to a new unique file under the expander's temp area and points
        /// doc.TempFile at it. TempFile is only assigned after Save succeeds, so a failed save
        /// leaves it unchanged and surfaces as an ExtractionException.
        /// </summary>
        public static void ExtractAttachment(DpsDocument doc, ExpanderBase expander, Independentsoft.Msg.Attachment attachment)
        {
            try
            {
                doc.AppliedProcesses |= SubProcessFlags.Extract;

                var tempPath = System.IO.Path.Combine(expander.GenerateUniqueTemp(), ExpanderBase.GenerateUniqueFileName(doc.FileTitle));
                attachment.Save(tempPath);

                doc.TempFile = tempPath;
            }
            catch (Exception e)
            {
                throw new ExtractionException(e.Message, e);
            }
        }

        /// <summary>
        /// Copies calendar fields. Times go through ToValidatedUniversalTime, and the meeting
        /// status text depends on the hashing version (see GetMeetingStatus), so the same item can
        /// yield different strings under different versions.
        /// </summary>
        public static Appointment GetAppointmentData(Message msg, int emailHashingVersion)
        {
            return new Appointment
            {
                IsRecurring = msg.IsRecurring,
                RecurrencePattern = msg.RecurrencePatternDescription ?? string.Empty,
                RecurrenceType = msg.RecurrenceType.ToString(),
                StartTime = PstUtil.ToValidatedUniversalTime(msg.AppointmentStartTime),
                EndTime = PstUtil.ToValidatedUniversalTime(msg.AppointmentEndTime),
                Location = msg.Location ?? string.Empty,
                MeetingStatus = GetMeetingStatus(msg.MeetingStatus, emailHashingVersion),
                IsAllDayEvent = msg.IsAllDayEvent
            };
        }

        /// <summary>
        /// Picks an attachment's display name. The first source that yields a non-empty name wins,
        /// in this order: the embedded message subject, the OLE storage name, the name of the file
        /// inside OleData.mso, then LongFileName, FileName and DisplayName. The result is passed
        /// through SanitizeMetadata.
        /// </summary>
        public static string GetAttachmentName(Attachment att, int attachNum)
        {
            var fileName = string.Empty;

            if (IsEmbeddedMessage(att))
            {
                fileName = att.EmbeddedMessage.Subject;
            }
            else if (att.Method == AttachmentMethod.Ole)
            {
                try
                {
                    // A failure while reading OLE storage is swallowed so the name falls back to
                    // the file name properties below.
                    fileName = OleAttachmentUtil.GetNameForOleAttachment(att.DataObjectStorage, att.DataObject ?? att.Data);
                }
                catch { }
            }
            else if ((att.FileName ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                using (var memStream = new MemoryStream(att.Data))
                {
                    EmbeddedFile embed;
                    if (OleDataMso.TryConvert(memStream, out embed))
                        fileName = embed.FileTitle;
                }
            }

            // IsNullOrEmpty is used here, so a whitespace-only name from the branches above is
            // kept. The later checks use IsNullOrWhiteSpace.
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = att.LongFileName;
                if (String.IsNullOrWhiteSpace(fileName))
                    fileName = att.FileName;
                if (String.IsNullOrWhiteSpace(fileName))
                    fileName = att.DisplayName;
                // attachNum is zero-based and printed with five digits. For example, attachNum 2
                // gives "ATT00003.ms-tnef". Any other nameless attachment gets the fixed
                // "[Untitled Attachment]" text.
                if (String.IsNullOrWhiteSpace(fileName))
                {
                    // TNEF attachments are named differently in MAPI / Outlook - MAPI files these as 'ATT0001.ms-tnef', 'ATT0002.ms-tnef', etc.
                    if ((att.MimeTag?.ToLower() ?? "") == "application/ms-tnef")
                        fileName = $"ATT{attachNum + 1:D5}.ms-tnef";
                    else
                        fileName = "[Untitled Attachment]";
                }
            }

            return fileName.SanitizeMetadata();
        }

        /// <summary>
        /// Maps contact properties one to one. Null strings become empty, and the two dates go
        /// through ToValidatedUniversalTime.
        /// </summary>
        public static Contact GetContactData(Message msg)
        {
            return new Contact
            {
                Company = msg.CompanyName ?? string.Empty,
                JobTitle = msg.Title ?? string.Empty,
                DisplayName = msg.DisplayName ?? string.Empty,
                DisplayNamePrefix = msg.DisplayNamePrefix ?? string.Empty,
                BusinessAddress = msg.BusinessAddress ?? string.Empty,
                BusinessHomePage = msg.BusinessHomePage ?? string.Empty,
                BusinessFax = msg.BusinessFax ?? string.Empty,
                BusinessPhone = msg.BusinessPhone ?? string.Empty,
                BusinessPhone2 = msg.BusinessPhone2 ?? string.Empty,
                CompanyMainPhone = msg.CompanyMainPhone ?? string.Empty,
                OfficeLocation = msg.OfficeLocation ?? string.Empty,
                AssistantName = msg.AssistentName ?? string.Empty,
                AssistantPhone = msg.AssistentPhone ?? string.Empty,
                CellularPhone = msg.CellularPhone ?? string.Empty,
                HomeAddress = msg.HomeAddress ?? string.Empty,
                OtherAddress = msg.OtherAddress ?? string.Empty,
                HomeFax = msg.HomeFax ?? string.Empty,
                HomePhone = msg.HomePhone ?? string.Empty,
                HomePhone2 = msg.HomePhone2 ?? string.Empty,
                Birthday = PstUtil.ToValidatedUniversalTime(msg.Birthday),
                Spouse = msg.SpouseName ?? string.Empty,
                WeddingAnniversary = PstUtil.ToValidatedUniversalTime(msg.WeddingAnniversary),
                PersonalHomePage = msg.PersonalHomePage ?? string.Empty,
                InstantMessengerAddress = msg.InstantMessengerAddress ?? string.Empty,
                GovernmentId = msg.GovernmentId ?? string.Empty,
                CustomerId = msg.CustomerId ?? string.Empty,
                DepartmentName = msg.DepartmentName ?? string.Empty,
                ManagerName = msg.ManagerName ?? string.Empty,
                ContactEmail = msg.Email1Address ?? string.Empty,
                ContactEmail2 = msg.Email2Address ?? string.Empty,
                ContactEmail3 = msg.Email3Address ?? string.Empty,
                ContactEmailDisplayAs = msg.Email1DisplayAs ?? string.Empty,
                ContactEmail2DisplayAs = msg.Email2DisplayAs ?? string.Empty,
                ContactEmail3DisplayAs = msg.Email3DisplayAs ?? string.Empty
            };
        }

        /// <summary>
        /// Journal fields; null strings become empty and both times are validated to UTC.
        /// </summary>
        public static Journal GetJournalData(Message msg)
        {
            return new Journal
            {
                JournalType = msg.JournalType ?? string.Empty,
                JournalTypeDescription = msg.JournalTypeDescription ?? string.Empty,
                StartTime = PstUtil.ToValidatedUniversalTime(msg.JournalStartTime),
                EndTime = PstUtil.ToValidatedUniversalTime(msg.JournalEndTime)
            };
        }

        public static int GetPstItemsCount(Independentsoft.Pst.PstFile pst)
        {
            var fCount = 0;

            var allFolders = pst.Root.GetFolders(true).ToArray();
            for (var ndx = 0; ndx < allFolders.Count(); ndx++)
            {
                var folder = allFolders[ndx];
                if (folder == null) continue;

                var allItems = folder.GetItems().ToArray();
            }

            return fCount;
        }

        /// <summary>
        /// Builds the task block. Status text depends on the hashing version (see GetTaskStatus),
        /// and Companies is joined with ";" only when the list is present, so otherwise it keeps
        /// its default.
        /// </summary>
        public static IXVARO.Dps.Mail.Meta.Task GetTaskData(Message msg, int emailHashingVersion)
        {
            var r = new IXVARO.Dps.Mail.Meta.Task
            {
                Owner = msg.Owner ?? string.Empty,
                Ownership = msg.TaskOwnership.ToString(),
                Delegator = msg.Delegator ?? string.Empty,
                DelegationState = msg.TaskDelegationState.ToString(),
                DueDate = PstUtil.ToValidatedUniversalTime(msg.TaskDueDate),
                StartDate = PstUtil.ToValidatedUniversalTime(msg.TaskStartDate),
                Status = GetTaskStatus(msg.TaskStatus, emailHashingVersion),
                PercentComplete = msg.PercentComplete,
                IsTaskCompleted = msg.IsComplete,
                IsTeamTask = msg.IsTeamTask,
                ActualWork = msg.ActualWork,
                TotalWork = msg.TotalWork,
                CommonStartTime = PstUtil.ToValidatedUniversalTime(msg.CommonStartTime),
                CommonEndTime = PstUtil.ToValidatedUniversalTime(msg.CommonEndTime)
            };

            if (msg.Companies != null)
                r.Companies = string.Join(";", msg.Companies);

            return r;
        }

        /// <summary>
        /// Adds one MD5 per attachment to doc.AttachmentMd5Hashes. A single MD5-only provider is
        /// reused across attachments, and its Md5Hash is read right after each hash call. A failing
        /// attachment is logged as a HashingException and the loop moves on to the next one.
        /// </summary>
        public static void HashAttachments(DpsEmail doc, ExpanderBase expander, Message msg)
        {
            var h = new DefaultHashProvider { Algos = HashAlgorithms.Md5 };
            foreach (var a in msg.Attachments)
            {
                try
                {
                    if (IsEmbeddedMessage(a))
                    {
                        // Embedded messages whose class is in the PST message class filter
                        // contribute no hash at all.
                        if (expander.PstExpanderOptions.PstMessageClassFilter.Contains(a.EmbeddedMessage.MessageClass ?? string.Empty))
                            continue;

                        // The embedded message is turned into its own DpsEmail, given metadata
                        // and, when needed, content, then hashed by the expander. Its MD5 is what
                        // stands for it in the parent's list.
                        var e = doc.NewEmbeddedMessageAttachment("", 0, a.EmbeddedMessageSize(), string.Empty);
                        SetMessageMetadata(e, expander, a.EmbeddedMessage);
                        if (MailUtil.ContentRequired(expander))
                            SetContent(e, expander, a.EmbeddedMessage);
                        expander.HashMailItem(e);
                        doc.AttachmentMd5Hashes.Add(e.Md5);
                    }

                    if (IsLinkedAttachment(a))
                    {
                        // A linked file that no longer exists on disk is skipped rather than
                        // hashed as empty.
                        if (!System.IO.File.Exists(PathFromLinkedAttachment(a)))
                            continue;

                        h.HashFile(PathFromLinkedAttachment(a));
                        doc.AttachmentMd5Hashes.Add(h.Md5Hash);
                    }
                    else
                    {
                        // An empty or null buffer adds nothing, so attachments without data do not
                        // add a hash of empty input.
                        var buffer = DeflateAttachment(a);
                        if (buffer.IsNullOrEmpty())
                            continue;

                        h.HashBytes(buffer);
                        doc.AttachmentMd5Hashes.Add(h.Md5Hash);
                    }
                }
                catch (Exception e)
                {
                    doc.Exceptions.Add(new HashingException("Failed to incorporate attachment content into the email hash. Standard email hashing will still be applied.", e));
                }
            }
        }

        /// <summary>
        /// Attachment hashes are collected before expander.HashMailItem runs, so they are in place
        /// when the email hash is computed. This only happens when the message has attachments and
        /// the AttContent field is required.
        /// </summary>
        public static void HashMailItem(DpsEmail doc, ExpanderBase expander, Message msg)
        {
            try
            {
                if (msg.Attachments.Count > 0 && (expander.RequiredMailHashFields & MailHashFlags.AttContent) == MailHashFlags.AttContent)
                    HashAttachments(doc, expander, msg);

                expander.HashMailItem(doc);
            }
            catch (Exception e)
            {
                doc.Exceptions.Add(new HashingException(e.Message, e));
            }
        }

        /// <summary>
        /// Both checks are needed: the method must be EmbeddedMessage and the parsed message must
        /// be present.
        /// </summary>
        public static bool IsEmbeddedMessage(Attachment att)
        {
            return (att.EmbeddedMessage != null && att.Method == AttachmentMethod.EmbeddedMessage);
        }

        /// <summary>
        /// Any of the three by-reference methods counts as linked. The data is then read from the
        /// path given by PathFromLinkedAttachment rather than from the attachment body.
        /// </summary>
        public static bool IsLinkedAttachment(Attachment att)
        {
            return att.Method == AttachmentMethod.ByReference ||
                   att.Method == AttachmentMethod.ByReferenceOnly ||
                   att.Method == AttachmentMethod.ByReferenceResolve;
        }

        /// <summary>
        /// A linked attachment whose path is empty also counts as missing, because File.Exists
        /// returns false for an empty path.
        /// </summary>
        public static bool IsMissingLinkedAttachment(Attachment att)
        {
            return IsLinkedAttachment(att) && !System.IO.File.Exists(PathFromLinkedAttachment(att));
        }

        /// <summary>
        /// Decides whether an attachment is listed by name. It is left out when it is an inline
        /// image referenced from the HTML or RTF body, a linked file that is missing, a zero-size
        /// ".bin", or an embedded message whose class is filtered out.
        /// </summary>
        public static bool IsValidFileAttachment(Message parentMessage, ExpanderBase expander, Attachment att, List<string> imgList)
        {
            if (MailUtil.IsInlineImage(att.MimeTag, att.ContentId, att.ContentLocation))
            {
                // The RTF body is decoded with the default encoding so that it can be searched as
                // text for the image reference, alongside the HTML text and the image sources
                // list.
                var body = parentMessage.BodyRtf == null ? string.Empty : Globals.EncodingDefault.GetString(parentMessage.BodyRtf);
                if (MailUtil.BodyContainsImageReference(att.ContentId, parentMessage.BodyHtmlText, body, att.ContentLocation, imgList))
                    return false;
            }

            if (IsMissingLinkedAttachment(att))
                return false;

            if (att.Extension == ".bin" && att.Size == 0)
                return false;

            if (IsEmbeddedMessage(att))
            {
                if (expander.PstExpanderOptions.PstMessageClassFilter.Contains(att.EmbeddedMessage.MessageClass ?? string.Empty))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// LongPathName is preferred; PathName is used when it is blank. The result is never null.
        /// </summary>
        public static string PathFromLinkedAttachment(Attachment att)
        {
            var fPath = att.LongPathName;

            if (string.IsNullOrWhiteSpace(fPath))
                fPath = att.PathName;

            return fPath ?? string.Empty;
        }

        /// <summary>
        /// Only Required, Optional and Resource recipients are filed as attendees. To, Cc and Bcc
        /// types are ignored here, because SetMessageMetadata calls this instead of
        /// SetMessageRecipients for appointments.
        /// </summary>
        public static void SetAppointmentAttendees(DpsEmail doc, Message msg)
        {
            foreach (var r in msg.Recipients)
            {
                switch (r.RecipientType)
                {
                    case RecipientType.Required:
                        doc.AppointmentData.Required.Add(PstNetPstUtil.AddressEntryFromRecipient(r));
                        break;

                    case RecipientType.Optional:
                        doc.AppointmentData.Optional.Add(PstNetPstUtil.AddressEntryFromRecipient(r));
                        break;

                    case RecipientType.Resource:
                        doc.AppointmentData.Resources.Add(PstNetPstUtil.AddressEntryFromRecipient(r));
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Joins the names of listed attachments with ";". DisplayAttachments is left untouched
        /// when none qualify.
        /// </summary>
        public static void SetAttachmentDisplayNames(DpsEmail doc, ExpanderBase expander, Message msg)
        {
            var attachments = new List<string>();

            // The HTML image sources are parsed once and shared by every IsValidFileAttachment
            // call in the loop.
            var imageList = MailUtil.LoadImageSourcesFromHtml(msg.BodyHtmlText);

            for (var i = 0; i < msg.Attachments.Count; i++)
            {
                var att = msg.Attachments[i];
                if (!IsValidFileAttachment(msg, expander, att, imageList))
                    continue;

                // The index of the attachment in the full list is passed, not its position among
                // the listed ones. So an unnamed TNEF attachment at index 1 is named
                // ATT00002.ms-tnef even if index 0 was skipped.
                attachments.Add(GetAttachmentName(att, i));
            }

            if (attachments.Count > 0)
                doc.DisplayAttachments = string.Join(";", attachments.ToArray());
        }

        /// <summary>
        /// Fills doc.Content from the first body form that yields text. When rich formats are
        /// favoured the order is RTF, HTML, plain text, RTF, HTML; otherwise it is plain text, RTF,
        /// HTML. Each later step runs only while Content is still empty.
        /// </summary>
        public static void SetContent(DpsEmail doc, ExpanderBase expander, Message msg)
        {
            var favorRich = false;

            // The first matching option decides. The ANSI option is checked last and, for non-MSG
            // expanders, follows whether the parent store is ANSI.
            if (expander.PstExpanderOptions.PstFavorContentConversionForMime && expander is MimeFileExpander)
                favorRich = true;
            else if (expander.PstExpanderOptions.PstFavorContentConversionForMsg && expander is MsgFileExpander)
                favorRich = true;
            else if (expander.PstExpanderOptions.PstFavorContentConversionForPst && (expander is PstNetPstExpander || expander is PstNetPstItemExpander))
                favorRich = true;
            else if (expander.PstExpanderOptions.PstFavorContentConversionForAnsi)
            {
                if (expander is MsgFileExpander && msg.StoreSupportMasks.Count == 19)
                    favorRich = true;
                else
                    favorRich = doc.IsParentStoreAnsi;
            }

            // Content is reset so that text left from an earlier call cannot stop the fallback
            // chain below.
            doc.Content = string.Empty;

            if (favorRich)
            {
                if (string.IsNullOrEmpty(doc.Content) && msg.HasRtf())
                {
                    // The file type override tells the extractor how to read the buffer; it is set
                    // again before each attempt, so the last attempt made decides its final value.
                    doc.DtSearchFileTypeOverride = TypeId.TxtRtf;
                    expander.ExtractContent(doc, msg.BodyRtf, true);
                }

                if (string.IsNullOrEmpty(doc.Content) && msg.HasHtml())
                {
                    doc.DtSearchFileTypeOverride = TypeId.TxtHtml;
                    var htmlBuffer = GetByteArrayForExtraction(msg);
                    expander.ExtractContent(doc, htmlBuffer, true);
                }
            }

            if (string.IsNullOrEmpty(doc.Content) && msg.HasPlainText())
            {
                string html = msg.HasHtml() ? msg.BodyHtmlText : string.Empty;
                // The HTML body is passed along with the plain text when present; both go to
                // PstUtil.SetContentFromTextBody with the hashing version.
                PstUtil.SetContentFromTextBody(doc, msg.Body, html, expander.EmailHashingVersion);
            }

            if (string.IsNullOrEmpty(doc.Content) && msg.HasRtf())
            {
                doc.DtSearchFileTypeOverride = TypeId.TxtRtf;
                expander.ExtractContent(doc, msg.BodyRtf, true);
            }

            if (string.IsNullOrEmpty(doc.Content) && msg.HasHtml())
            {
                doc.DtSearchFileTypeOverride = TypeId.TxtHtml;
                var htmlBuffer = GetByteArrayForExtraction(msg);
                expander.ExtractContent(doc, htmlBuffer, true);
            }

            // An empty result is normalised to size 0 with HasValidContent false. Any text sets
            // HasValidContent true.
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
        /// Chooses the bytes handed to HTML extraction. When the HTML is detected as UTF-8 and
        /// carries encoding tags, the text is compared with a Unicode-to-UTF-8 conversion and with
        /// its own UTF-8 and Unicode encoded forms. The first form that matches the text is used,
        /// and the raw BodyHtml bytes are used if none match. Text not detected as UTF-8 is encoded
        /// as Unicode when it looks like Unicode, or with the default encoding otherwise.
        /// </summary>
        private static byte[] GetByteArrayForExtraction(Message msg)
        {
            bool hasUtfEncodingTags = false;
            if (msg.BodyHtmlText.IsHtmlUTF8Encoded(out hasUtfEncodingTags))
            {
                if (hasUtfEncodingTags)
                {
                    var convertString = DpsStringExtensions.ConvertString(Encoding.Unicode, Encoding.UTF8, msg.BodyHtmlText);

                    if (msg.BodyHtmlText == convertString)
                        return Encoding.UTF8.GetBytes(convertString);
                    else if (msg.BodyHtmlText == Encoding.UTF8.GetEncodedString(msg.BodyHtmlText))
                        return Encoding.UTF8.GetBytes(msg.BodyHtmlText);
                    else if (msg.BodyHtmlText == Encoding.Unicode.GetEncodedString(msg.BodyHtmlText))
                        return Encoding.Unicode.GetBytes(msg.BodyHtmlText);

                    return msg.BodyHtml;
                }

                return msg.BodyHtml;
            }

            if (msg.BodyHtmlText.IsUnicode())
                return Encoding.Unicode.GetBytes(msg.BodyHtmlText);

            return Globals.EncodingDefault.GetBytes(msg.BodyHtmlText);
        }

        /// <summary>
        /// Populates the From-field of a DpsEmail object
        /// </summary>
        /// <param name="doc">The DpsEmail object to populate</param>
        /// <param name="msg">The Independentsoft.Msg.Message object from which to populate the DpsEmail object</param>
        /// <param name="inspectSmtpHeaders">When true, the Transport Message Headers will be scanned to look for Sender Name and Sender Address</param>
        /// <remarks>
        /// <para>'Proxy' comes from the Microsoft terminology which designates the 'Sent Representing' fields.</para>
        /// <para>
        /// Generic population of the sender fields is determined by iterating from the following known fields (in order of priority):
        /// <list type="number">
        /// <item><description><c>Sent Representing</c> fields when populated</description></item>
        /// <item><description><c>Sender</c> fields</description></item>
        /// </list>
        /// </para>
        /// <para>
        /// The specific fields for Message, MessageSent, and MessageReceived
        /// (the auto-generating notifications that message was received) 
        /// object types and Exchange hosted mailboxes were using during
        /// 2017/2018 when this method was written are the follwing:
        /// </para>
        /// <list type="table">
        /// <listheader>
        /// <term><para>MAPI Property fields</para></term>
        /// <description><para>Independentsoft.Msg Message object property/field</para></description>
        /// </listheader>
        /// <item>
        /// <term>SentRepresentingAddressType</term>
        /// <description>Message.SentRepresentingAddressType</description>
        /// </item>
        /// <item>
        /// <term>SentRepresentingEmailAddress</term>
        /// <description>Message.SentRepresentingEmailAddress</description>
        /// </item>
        /// <item>
        /// <term>SentRepresentingName</term>
        /// <description>Message.SentRepresentingName</description>
        /// </item>
        /// <item>
        /// <term>SenderAddressType</term>
        /// <description>Message.SenderAddressType</description>
        /// </item>
        /// <item>
        /// <term>SenderEmailAddress</term>
        /// <description>Message.SenderEmailAddress</description>
        /// </item>
        /// <item>
        /// <term>SenderName</term>
        /// <description>Message.SenderName</description>
        /// </item>
        /// </list>
        /// </remarks>
        public static void SetFrom(DpsEmail doc, Message msg, bool inspectSmtpHeaders = false)
        {
            //
            // Determine generic values, sender email address prioritizing sender fields, fall back on 
            // according to the general preferences of the MailStore object.
            //
            var nSender = (msg.SenderName ?? string.Empty).SanitizeMetadata();
            // The sender address and address type are sanitized like the name, so later
            // comparisons with "SMTP" and "EX" work on cleaned values.
            var sSender = (msg.SenderEmailAddress ?? string.Empty).SanitizeMetadata();
            var aSender = (msg.SenderAddressType ?? string.Empty).SanitizeMetadata();

            if (string.IsNullOrWhiteSpace(sSender))
            {
                if (aSender == "SMTP")
                {
                    if (MailUtil.TryParseSmtp(msg.SenderName, out var dn, out var sa))
                    {
                        nSender = dn;
                        sSender = sa;
                    }
                    else if (MailUtil.IsX400(msg.SenderName))
                    {
                        sSender = msg.SenderName.SanitizeMetadata();
                        aSender = "EX";
                    }
                }

                if (aSender == "EX" && MailUtil.TryParseX400DisplayName(msg.SenderName, out var dnx400))
                {
                    nSender = dnx400;
                }
            }

            // An X.400 address is kept only for "EX" senders; for other types xSender is empty.
            var xSender = (aSender == "EX" ? sSender : string.Empty).SanitizeMetadata();

            //
            // Determine values for the 'Representing' values. This preferentially consumes those values,
            // as they represent the original source of the message, instead of the addresses being STMP-relayed.
            // In cases where the code cannot determine if a 'Representing' field is populated or comes from someone else,
            // use sender fields (ie if nSent is equivalent to nSender && sSent is equiv to sSender, populate nSent/sSent from sender).
            //
            var nSent = (msg.SentRepresentingName ?? nSender).SanitizeMetadata();
            // Null Sent Representing values fall back to the sender values, so a message without
            // them ends up with identical sender and sent values and no ProxySender.
            var sSent = (msg.SentRepresentingEmailAddress ?? sSender).SanitizeMetadata();
            var aSent = (msg.SentRepresentingAddressType ?? aSender).SanitizeMetadata();

            // The parse runs only when the Sent Representing address is blank but its name is not.
            // When both are blank, the fallbacks above already hold the sender values.
            if (string.IsNullOrWhiteSpace(msg.SentRepresentingEmailAddress) && !string.IsNullOrWhiteSpace(msg.SentRepresentingName))
            {
                if (aSent == "SMTP")
                {
                    if (MailUtil.TryParseSmtp(msg.SentRepresentingName, out var dn, out var sa))
                    {
                        nSent = dn;
                        sSent = sa;
                    }
                    else if (MailUtil.IsX400(msg.SentRepresentingName))
                    {
                        sSent = msg.SentRepresentingName.SanitizeMetadata();
                        aSent = "EX";
                    }
                }

                if (aSent == "EX" && MailUtil.TryParseX400DisplayName(msg.SentRepresentingName, out var dnx400))
                {
                    nSent = dnx400;
                }
            }

            var xSent = (aSent == "EX" ? sSent : string.Empty).SanitizeMetadata();

            // Make sure that msg.TransportMessageHeaders has been populated by the code that instantiated
            // the original Independentsoft.Msg.Message object
            if (inspectSmtpHeaders)
            {
                // Headers are consulted only when at least one side is not plain SMTP. Non-empty
                // header values override the names and addresses worked out above, while the
                // address types stay as they were.
                if (aSender != "SMTP" || aSent != "SMTP")
                {
                    PstUtil.ExtractSenderFieldsFromHeaders(doc, aSender, aSent, out var headerSenderName, out var headerSenderSMTPAddress, out var headersSentName, out var headersSentSMTPAddress);

                    if (!string.IsNullOrEmpty(headerSenderName))
                        nSender = headerSenderName;

                    if (!string.IsNullOrEmpty(headerSenderSMTPAddress))
                        sSender = headerSenderSMTPAddress;

                    if (!string.IsNullOrEmpty(headersSentName))
                        nSent = headersSentName;

                    if (!string.IsNullOrEmpty(headersSentSMTPAddress))
                        sSent = headersSentSMTPAddress;
                }
            }

            // Determine email domain
            doc.FromDomain = MailUtil.DomainFromAddress(sSent);

            // The domain is taken from the first source that yields one, in the order sent SMTP,
            // sent X.400, sender SMTP, sender X.400.
            if (string.IsNullOrWhiteSpace(doc.FromDomain))
                doc.FromDomain = MailUtil.DomainFromAddress(xSent);

            if (string.IsNullOrWhiteSpace(doc.FromDomain))
                doc.FromDomain = MailUtil.DomainFromAddress(sSender);

            if (string.IsNullOrWhiteSpace(doc.FromDomain))
                doc.FromDomain = MailUtil.DomainFromAddress(xSender);

            // scrub dupes
            if (nSender == sSender)
                sSender = string.Empty;
            // Dupes are scrubbed after the domain is found, so an address equal to its display
            // name can still supply the domain.
            if (nSender == xSender)
                xSender = string.Empty;

            if (nSent == sSent)
                sSent = string.Empty;
            if (nSent == xSent)
                xSent = string.Empty;

            doc.From.DisplayName = nSent;              // The actual sender of the email - 'On Behalf Of' may be conveyed via ProxySender
            doc.From.X400Address = xSent;
            doc.From.SmtpAdress = sSent;

            // The comparison ignores case and uses the scrubbed values. For example,
            // SentRepresentingName "Boss" and SenderName "Assistant" give From "Boss" with
            // ProxySender "Assistant".
            if (string.Compare(nSent, nSender, true) != 0 || string.Compare(sSent, sSender, true) != 0) // The sender and the proxy sender differ
            {
                doc.From.ProxySender = new AddressEntry   // If set, the sender sent it on behalf of another user
                {
                    DisplayName = nSender,
                    X400Address = xSender,
                    SmtpAdress = sSender
                };
            }
        }

        /// <summary>
        /// Fills identification and message metadata. SetFrom must run before the appointment
        /// branch, because the organizer is set to doc.From.
        /// </summary>
        public static void SetMessageMetadata(DpsEmail doc, ExpanderBase expander, Independentsoft.Msg.Message msg)
        {
            doc.AppliedProcesses |= SubProcessFlags.Identify;

            // Loose email files keep their existing type fields. Otherwise the type is MIME or
            // Outlook message by category, and the description and MIME type come from the
            // identification provider.
            if (!doc.FileCat.IsLooseEmail())
            {
                doc.FileType = doc.FileCat == FileCategory.MailFileMime ? WellKnownFileType.InternetMessageMime : WellKnownFileType.MsOutlookMessage;

                var ext = FileIdentificationFactory.CreateFileIdentificationProvider();
                var result = ext.IdentifyFileType(doc.FileType);
                doc.FileTypeDesc = result.FileTypeDescription;
                doc.MimeType = result.MimeType;
            }

            doc.MessageClass = msg.MessageClass?.ToUpperInvariant() ?? string.Empty;

            doc.Subject = (msg.Subject ?? string.Empty).Trim().SanitizeMetadata();
            doc.SubjectPrefix = (msg.SubjectPrefix ?? string.Empty).SanitizeMetadata();

            // A size already set by the caller is kept; the message size is only used when it is
            // zero.
            if (doc.Size == 0)
                doc.Size = msg.Size;

            doc.IntMsgId = msg.InternetMessageId ?? string.Empty;
            doc.ConversationTopic = msg.ConversationTopic ?? string.Empty;
            doc.MessageHeaders = msg.TransportMessageHeaders ?? string.Empty;

            if (msg.ConversationIndex != null)
                doc.ConversationIndex = msg.ConversationIndex.ToHexString();

            doc.InReplyToId = msg.InReplyTo ?? string.Empty;
            
            doc.DeliveryReceipt = msg.DeliveryReportRequested;
            doc.ReadReciept = msg.ReadReceiptRequested;
            doc.Sent = PstUtil.ToValidatedUniversalTime(msg.ClientSubmitTime);
            doc.Received = PstUtil.ToValidatedUniversalTime(msg.MessageDeliveryTime);

            // When the creation and modification dates are not accepted (UpdateDates returns
            // false), the Sent time is used for both.
            if (!doc.UpdateDates(msg.CreationTime, msg.LastModificationTime, DocDateSource.EmbeddedMetadata, false, PstUtil.OutlookNullDateTime))
                doc.UpdateDates(doc.Sent, doc.Sent, DocDateSource.EmbeddedMetadata, false);

            doc.LastAuthor = msg.LastModifierName ?? string.Empty;

            if (msg.Categories != null)
                doc.Categories = string.Join(";", msg.Categories);

            if (msg.Keywords != null)
                doc.Keywords = string.Join(";", msg.Keywords);

            doc.Sensitivity = (int)msg.Sensitivity;
            doc.Importance = (int)msg.Importance;
            doc.MessageCodePage = msg.MessageCodePage;
            doc.IconIndex = msg.IconIndex;
            doc.FlagDueBy = PstUtil.ToValidatedUniversalTime(msg.FlagDueBy);
            doc.FlagStatus = msg.FlagStatus != FlagStatus.None ? msg.FlagStatus.ToString() : string.Empty;
            doc.LastVerbExecuted = msg.LastVerbExecuted.ToString();
            doc.LastVerbExecutionTime = PstUtil.ToValidatedUniversalTime(msg.LastVerbExecutionTime);
            doc.IsPrivate = msg.IsPrivate;
            doc.Label = msg.Label;
            doc.AppointmentData = PstNetPstUtil.GetAppointmentData(msg, expander.EmailHashingVersion);
            doc.JournalData = PstNetPstUtil.GetJournalData(msg);
            doc.TaskData = PstNetPstUtil.GetTaskData(msg, expander.EmailHashingVersion);
            doc.ContactData = PstNetPstUtil.GetContactData(msg);

            SetFrom(doc, msg, expander.ParseHeadersForSmtpAddresses);

            // Appointments fill attendee lists instead of To/Cc/Bcc. So To, Cc and Bcc are not
            // filled here for calendar items.
            if (PstUtil.IsAppointment(doc))
            {
                doc.AppointmentData.Organizer = doc.From;
                PstNetPstUtil.SetAppointmentAttendees(doc, msg);
            }
            else
            {
                PstNetPstUtil.SetMessageRecipients(doc, msg, expander.ParseHeadersForSmtpAddresses);
            }

            PstNetPstUtil.SetAttachmentDisplayNames(doc, expander, msg);

            // For distribution lists the message is saved to memory and handed to the Aspose
            // reader. The position is rewound to 0 because Save leaves it at the end of the
            // stream.
            if (doc.MessageClassMapping == MessageClassMappings.DistributionList)
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    msg.Save(stream);
                    stream.Position = 0;
                    AsposePstUtil.GetDistributionListDataFromStream(stream, doc);
                }
            }
        }

        /// <summary>
        /// Sorts recipients into To, Cc and Bcc, with Required also going to To. It notes which
        /// lists hold "EX" recipients so their SMTP addresses can be looked up in the headers; the
        /// notes are only taken when parseForSmtp is true.
        /// </summary>
        public static void SetMessageRecipients(DpsEmail doc, Message msg, bool parseForSmtp)
        {
            var toX400 = false;
            var ccX400 = false;
            var bccX400 = false;

            foreach (var r in msg.Recipients)
            {
                switch (r.RecipientType)
                {
                    case RecipientType.Cc:
                        doc.Cc.Add(AddressEntryFromRecipient(r));
                        if (r.AddressType == "EX" && parseForSmtp)
                            ccX400 = true;
                        break;

                    case RecipientType.Bcc:
                        doc.Bcc.Add(AddressEntryFromRecipient(r));
                        if (r.AddressType == "EX" && parseForSmtp)
                            bccX400 = true;
                        break;

                    case RecipientType.Required:
                    case RecipientType.To:
                        doc.To.Add(AddressEntryFromRecipient(r));
                        if (r.AddressType == "EX" && parseForSmtp)
                            toX400 = true;
                        break;

                    default:
                        break;
                }
            }

            if (toX400 || ccX400 || bccX400)
                SearchForRecipientSmtpAddresses(doc, toX400, ccX400, bccX400);
        }

        /// <summary>
        /// Read and UnSent are only ever set to true here, never cleared, so values set earlier
        /// survive.
        /// </summary>
        public static void SetPstItemMetadata(DpsEmail doc, Independentsoft.Pst.Item pstItem)
        {
            foreach (var f in pstItem.MessageFlags)
            {
                if (f == Independentsoft.Pst.MessageFlag.Read)
                    doc.Read = true;

                if (f == Independentsoft.Pst.MessageFlag.Unsent)
                    doc.UnSent = true;
            }

            doc.FlagIcon = (int)pstItem.FlagIcon;

            var t = pstItem.Table.Entries[InReplyToIdTag];
            if (t != null)
                doc.InReplyToId = t.GetStringValue();
        }

        /// <summary>
        /// Runs the whole pipeline for one message: class, S/MIME, metadata, content, hash, then
        /// content headers. Each stage's failure is recorded in doc.Exceptions so later stages
        /// still run.
        /// </summary>
        public static void SubProcessMessage(DpsEmail doc, ExpanderBase expander, Independentsoft.Msg.Message msg)
        {
            // An existing class is kept; SetMessageMetadata later overwrites it with the
            // upper-case message class anyway.
            if (string.IsNullOrWhiteSpace(doc.MessageClass))
                doc.MessageClass = msg.MessageClass?.ToUpper() ?? string.Empty;

            // Discover encrypted (not signed) messages
            string secureAttName = msg.Attachments.FirstOrDefault(x => PstUtil.SecureAttachNamesList.Contains(x.FileName?.ToLower() ?? string.Empty))?.FileName ?? string.Empty;
            // The first attachment whose lower-cased file name is in the secure names list
            // decides. "smime.p7m" and "smime.p7s" set these classes; any other match leaves the
            // class as it was.
            if (secureAttName.Equals("smime.p7m", StringComparison.OrdinalIgnoreCase))
                doc.MessageClass = "IPM.NOTE.SMIME";
            else if (secureAttName.Equals("smime.p7s", StringComparison.OrdinalIgnoreCase))
                doc.MessageClass = "IPM.NOTE.SMIME.SIGNED";

            try
            {
                // Do pre-processing, this may alter message body, attachments, etc.
                ISoftMime.PreprocessSmime(msg, MailUtil.ContentRequired(expander));
            }
            catch (EncryptedFileException e)
            {
                // An EncryptedFileException marks the document encrypted and not decrypted, keeps
                // the exception text as notes, and lets metadata extraction continue.
                doc.IsEncrypted = true;
                doc.IsDecrypted = false;
                doc.EncryptionNotes = e.Message;
            }

            try
            {
                doc.AppliedProcesses |= SubProcessFlags.Meta;
                PstNetPstUtil.SetMessageMetadata(doc, expander, msg);
            }
            catch (Exception e)
            {
                doc.Exceptions.Add(new MetadataExtractionException("Failed to retrieve all metadata for the message", e));
            }

            if (MailUtil.ContentRequired(expander))
            {
                try
                {
                    doc.AppliedProcesses |= SubProcessFlags.Content;
                    PstNetPstUtil.SetContent(doc, expander, msg);
                }
                catch (Exception e)
                {
                    doc.Exceptions.Add(new ContentExtractonException(e.Message, e));
                }
            }

            // Hashing happens only when Hash is a listing sub-process and the analysis performs
            // all hashing.
            if ((expander.ListingSubProcesses & SubProcessFlags.Hash) == SubProcessFlags.Hash && expander.AnalysisPerformsAllHashing)
                PstNetPstUtil.HashMailItem(doc, expander, msg);

            // Content produced only as a hashing input, without Content being a listing
            // sub-process, is cleared. Otherwise the metadata header is either prepended to the
            // content or stored apart.
            if ((expander.ListingSubProcesses & SubProcessFlags.Content) != SubProcessFlags.Content && (doc.AppliedProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
            {
                doc.ResetContentFields();
            }
            else
            {
                var contentHeader = ContentHeaders.GetContentHeaders(doc);
                if (expander.IncludeMetadataInContent)
                {
                    doc.Content = ContentHeaders.AddHeaderToContent(doc.Content, contentHeader);
                    doc.ContentSize = doc.Content.Length;
                }
                else
                {
                    doc.ContentHeaders = contentHeader;
                }

                // Content larger than MaxContentBuffer is handed to the expander's PutContent.
                if (doc.ContentSize > expander.MaxContentBuffer)
                    expander.PutContent(doc, doc.Content);
            }
        }

        /// <summary>
        /// A non-throwing wrapper around DeflateAttachment. Both catch branches record a
        /// ListingException, and the result is true only when a non-empty buffer was obtained.
        /// </summary>
        public static bool TryDeflateAttachment(DpsDocument doc, Independentsoft.Msg.Attachment att, out byte[] buffer)
        {
            buffer = null;

            try
            {
                buffer = DeflateAttachment(att);
            }
            catch (BufferAccessException e)
            {
                doc.Exceptions.Add(new ListingException(Expanders.PstExpander, e.Message, e));
            }
            catch (Exception e)
            {
                doc.Exceptions.Add(new ListingException(Expanders.PstExpander, e.Message, e));
            }

            return !buffer.IsNullOrEmpty();
        }

        /// <summary>
        /// Hashing versions 2 and 3 report None as "NonMeeting"; every other version and status
        /// uses the enum name, so None stays "None" there.
        /// </summary>
        private static string GetMeetingStatus(MeetingStatus status, int emailHashingVersion)
        {
            switch (emailHashingVersion)
            {
                case 2:
                case 3:
                    if (status == MeetingStatus.None)
                        return "NonMeeting";

                    return status.ToString();

                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// Hashing versions 2 and 3 report None as "NotStarted"; otherwise the enum name is used.
        /// </summary>
        private static string GetTaskStatus(TaskStatus status, int emailHashingVersion)
        {
            switch (emailHashingVersion)
            {
                case 2:
                case 3:
                    if (status == TaskStatus.None)
                        return "NotStarted";

                    return status.ToString();

                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// Fills in missing SMTP addresses of To, Cc and Bcc entries from the stored transport
        /// headers. A header is read only for lists flagged by SetMessageRecipients. There is
        /// nothing to do when no headers were kept.
        /// </summary>
        private static void SearchForRecipientSmtpAddresses(DpsEmail doc, bool toX400, bool ccX400, bool bccX400)
        {
            if (doc.MessageHeaders.Length <= 0)
                return;

            using (var mime = new Chilkat.Mime())
            {
                // Unlock the component
                mime.UnlockComponent(ChilkatBundleKey);

                // Load a MIME message from a file or string:
                mime.LoadMime(doc.MessageHeaders);

                // Index 0 is To, 1 is Cc and 2 is Bcc. An unflagged list is skipped; for Bcc, the
                // last index, break and continue both end the loop.
                for (var ndx = 0; ndx < 3; ndx++)
                {
                    string recipList;
                    AddressEntryList recips;

                    if (ndx == 0)
                    {
                        if (!toX400)
                            continue;

                        recipList = "to";
                        recips = doc.To;
                    }
                    else if (ndx == 1)
                    {
                        if (!ccX400)
                            continue;

                        recipList = "cc";
                        recips = doc.Cc;
                    }
                    else
                    {
                        if (!bccX400)
                            break;

                        recipList = "bcc";
                        recips = doc.Bcc;
                    }

                    var chilInput = mime.GetHeaderField(recipList) ?? string.Empty;

                    // For some reason the Chilkat object isn't returning
                    // an array of all addresses - use C#s small amount of
                    // parsing ability to split and parse the string
                    var smtps = chilInput.Split(new char[] { ',' });

                    // Only entries without an SMTP address are matched. Each takes the address of
                    // the first header item whose parsed display name equals its own exactly, and
                    // entries with no match keep an empty address.
                    foreach (var lr in recips)
                    {
                        if (string.IsNullOrEmpty(lr.SmtpAdress))
                        {
                            foreach (var smtp in smtps)
                            {
                                String displayName = string.Empty;
                                String emailAddress = string.Empty;

                                if (MailUtil.TryParseSmtp(smtp, out displayName, out emailAddress, true))
                                {
                                    if (displayName != lr.DisplayName)
                                        continue;

                                    lr.SmtpAdress = emailAddress;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
