/*
 * Turns one message parsed by the PstMsgProcessor engine (an Email) into a DpsEmail document:
 * metadata, sender and recipients, appointment, task, journal and contact data, extracted body
 * text, attachment display names and optional MD5 hashes. SubProcessMessage is the entry point and
 * runs its stages in a fixed order: metadata first, then content, then hashing, then content
 * headers. Metadata must come first because it copies the raw message headers onto the document,
 * and the sender and recipient helpers read those headers to recover SMTP addresses. Hashing
 * attachments builds a child document for each embedded message and runs that child through the
 * same metadata and content steps. The internal attachment helpers (buffer retrieval, naming,
 * validity checks) are also exposed for callers that list attachments separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dtSearch.Engine;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps.Compound;
using IXVARO.Dps.Content;
using IXVARO.Dps.FormatHelpers;
using IXVARO.Dps.Hashing;
using IXVARO.Dps.Mail.Mime;
using IXVARO.Dps.Mail.Meta;
using IXVARO.EdaCommon;
using IXVARO.FileIdentification;
using IXVARO.PstMsgProcessor;
using IXVARO.PstMsgProcessor.Output;
using Contact = IXVARO.Dps.Mail.Meta.Contact;

namespace IXVARO.Dps.Mail.Outlook
{
    /// <summary>
    /// Stateless helpers. Every method works only on the document, expander and email passed to it,
    /// plus the Chilkat key constant at the end.
    /// </summary>
    public static class CustomEnginePstUtil
    {
        /// <summary>
        /// Fills doc.Content by trying body sources in order, and each step runs only while Content
        /// is still empty, so the first source that yields text wins. When attemptHtmlFirst is true
        /// the order is RTF, HTML, plain text, RTF, HTML; otherwise it is plain text, RTF, HTML.
        /// For example, a MsgFileExpander with PstFavorContentConversionForMsg set and an email
        /// holding both RTF and plain text gets its content from the RTF. Plain text is used only
        /// if the RTF yields nothing and there is no usable HTML.
        /// </summary>
        public static void SetContent(DpsEmail doc, ExpanderBase expander, Email email)
        {
            var attemptHtmlFirst = false;
            // The first matching branch decides. The ANSI option is consulted only when no
            // expander-specific option matched, and in that case the result follows
            // doc.IsParentStoreAnsi instead of being forced to true.
            if (expander.PstExpanderOptions.PstFavorContentConversionForMime && expander is MimeFileExpander) { attemptHtmlFirst = true; }
            else if (expander.PstExpanderOptions.PstFavorContentConversionForMsg && expander is MsgFileExpander) { attemptHtmlFirst = true; }
            else if (expander.PstExpanderOptions.PstFavorContentConversionForPst && (expander is PstNetPstExpander || expander is PstNetPstItemExpander)) { attemptHtmlFirst = true; }
            else if (expander.PstExpanderOptions.PstFavorContentConversionForAnsi) { attemptHtmlFirst = doc.IsParentStoreAnsi; }

            //Force the conversion to be entirely from RTF or HTML. (Setting isUserTruth = true for ExtractContent method.)
            doc.Content = string.Empty;

            // Content was just cleared, so the first emptiness check in this block always passes
            // when the block runs.
            if (attemptHtmlFirst)
            {
                if (string.IsNullOrEmpty(doc.Content) && email.HasRtf())
                {
                    // The override tells the dtSearch-based extraction which format the bytes are
                    // in. It is set before every ExtractContent call because the same document
                    // goes through RTF and HTML attempts in turn.
                    doc.DtSearchFileTypeOverride = TypeId.it_RTF;
                    expander.ExtractContent(doc, email.RtfBytes, true);
                }

                if (string.IsNullOrEmpty(doc.Content) && email.HasHtml())
                {
                    doc.DtSearchFileTypeOverride = TypeId.it_HTML;
                    // The HTML string is turned back into bytes with an encoding chosen by
                    // GetByteArrayForExtraction, so the extractor receives bytes that match the
                    // markup.
                    var htmlBytes = GetByteArrayForExtraction(email);
                    expander.ExtractContent(doc, htmlBytes, true);
                }
            }

            // The plain-text path also receives the HTML body (or an empty string) and the
            // expander's hashing version, which PstUtil.SetContentFromTextBody uses together with
            // the text.
            if (string.IsNullOrEmpty(doc.Content) && email.HasPlainText())
            {
                var html = email.HasHtml() ? email.HtmlContent : string.Empty;
                PstUtil.SetContentFromTextBody(doc, email.Content, html, expander.EmailHashingVersion);
            }
            
            // Reached when there is no plain text or it produced nothing. With attemptHtmlFirst
            // set, RTF extraction runs here a second time.
            if (string.IsNullOrEmpty(doc.Content) && email.HasRtf())
            {
                doc.DtSearchFileTypeOverride = TypeId.it_RTF;
                expander.ExtractContent(doc, email.RtfBytes, true);
            }

            if (string.IsNullOrEmpty(doc.Content) && email.HasHtml())
            {
                doc.DtSearchFileTypeOverride = TypeId.it_HTML;
                var htmlBytes = GetByteArrayForExtraction(email);
                expander.ExtractContent(doc, htmlBytes, true);
            }

            // Normalises the failure case: a null Content becomes empty and ContentSize becomes
            // zero. When content was found, ContentSize is left as the extraction step set it.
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
        /// Adds every To, Cc and Bcc recipient to the matching document list and records, per list,
        /// whether any recipient still has address type EX. AddressEntryFromRecipient runs before
        /// the EX check and rewrites AddressType to "SMTP" when the recipient already carries an
        /// SMTP address. As a result, only EX recipients without an SMTP address raise a flag.
        /// </summary>
        public static void SetMessageRecipients(DpsEmail doc, Email email, bool parseForSmtp)
        {
            var unresolvedToRecipient = false;
            var unresolvedCcRecipient = false;
            var unresolvedBccRecipient = false;

            foreach (var r in email.To)
            {
                doc.To.Add(AddressEntryFromRecipient(r));

                // Flags are raised only when header parsing is enabled, so with parseForSmtp false
                // the header search below never runs.
                if (r.AddressType == "EX" && parseForSmtp)
                {
                    unresolvedToRecipient = true;
                }
            }

            foreach (var r in email.Cc)
            {
                doc.Cc.Add(AddressEntryFromRecipient(r));

                if (r.AddressType == "EX" && parseForSmtp)
                {
                    unresolvedCcRecipient = true;
                }
            }

            foreach (var r in email.Bcc)
            {
                doc.Bcc.Add(AddressEntryFromRecipient(r));

                if (r.AddressType == "EX" && parseForSmtp)
                {
                    unresolvedBccRecipient = true;
                }
            }

            // The header search reads doc.MessageHeaders, which SetMessageMetadata fills before it
            // calls this method.
            if (unresolvedToRecipient || unresolvedCcRecipient || unresolvedBccRecipient)
            {
                SearchForRecipientSmtpAddresses(doc, unresolvedToRecipient, unresolvedCcRecipient, unresolvedBccRecipient);
            }
        }

        /// <summary>
        /// Runs the per-message stages, with each stage in its own try block. A failure is stored
        /// in doc.Exceptions instead of propagating, so a metadata error does not stop content
        /// extraction or hashing. Each AppliedProcesses flag is set before its stage runs, so a
        /// stage that throws still counts as applied.
        /// </summary>
        public static void SubProcessMessage(DpsEmail doc, ExpanderBase expander, Email email)
        {
            // Gives the document a message class when none is set yet. SetMessageMetadata below
            // overwrites it with the same upper-cased value.
            if (string.IsNullOrWhiteSpace(doc.MessageClass))
            {
                // This handles checks for added classes such as "Microsoft Mail.Report.IPM.Note.DR.Failure".
                doc.MessageClass = email.MessageClass?.ToUpper() ?? string.Empty;
            }

            try
            {
                doc.AppliedProcesses |= SubProcessFlags.Meta;
                SetMessageMetadata(doc, expander, email);
            }
            catch (Exception e)
            {
                doc.Exceptions.Add(new MetadataExtractionException("Failed to retrieve all metadata for the message", e));
            }

            // Content may be extracted even when the listing does not ask for it, because
            // MailUtil.ContentRequired decides from the expander as a whole. The check at the end
            // of this method then discards it.
            if (MailUtil.ContentRequired(expander))
            {
                try
                {
                    doc.AppliedProcesses |= SubProcessFlags.Content;
                    SetContent(doc, expander, email);
                }
                catch (Exception e)
                {
                    doc.Exceptions.Add(new ContentExtractonException(e.Message, e));
                }
            }

            // Hashing runs after content extraction, so embedded messages and the document have
            // their content set by the time they are hashed. It runs only when the listing
            // includes Hash and the expander does all hashing during analysis.
            if ((expander.ListingSubProcesses & SubProcessFlags.Hash) == SubProcessFlags.Hash && expander.AnalysisPerformsAllHashing)
            {
                HashMailItem(doc, expander, email);
            }

            // Example: with ListingSubProcesses set to Meta|Hash and content extracted for
            // hashing, the content fields are reset here and the method returns. No content
            // headers are built and nothing is sent to PutContent.
            if ((expander.ListingSubProcesses & SubProcessFlags.Content) != SubProcessFlags.Content && (doc.AppliedProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
            {
                doc.ResetContentFields();
                return;
            }

            // Headers are built from the metadata already on the document, so they require the
            // metadata stage to have run.
            var headers = ContentHeaders.GetContentHeaders(doc);
            if (expander.IncludeMetadataInContent)
            {
                //Include headers at beginning of document.. Do not add to buffer
                doc.Content = ContentHeaders.AddHeaderToContent(doc.Content, headers, true);
                // The size is recalculated because prepending the headers lengthens the content.
                doc.ContentSize = doc.Content.Length;
            }
            else
            {
                //Save headers in Content Headers..And add to metadata
                doc.ContentHeaders = headers;
            }

            // Content longer than MaxContentBuffer is handed to the expander's PutContent. Content
            // at or below the limit stays on the document only.
            if (doc.ContentSize > expander.MaxContentBuffer)
            {
                expander.PutContent(doc, doc.Content);
            }
        }

        /// <summary>
        /// Returns the attachment's byte buffer. OLE storage attachments return OleAttachment. An
        /// attachment whose LongFilename is "OleData.mso" (in any letter case) returns the embedded
        /// file's data when OleDataMso.TryConvert succeeds. Everything else, including a failed
        /// conversion, returns the raw Attachment bytes. Any exception is rethrown as a
        /// BufferAccessException that wraps the original.
        /// </summary>
        internal static byte[] DeflateAttachment(EmailAttachment att)
        {
            try
            {
                if (att.AttachmentMethod == AttachmentMethod.OleStorage)
                {
                    return att.OleAttachment;
                }

                //MICROS-45196
                if ((att.LongFilename ?? string.Empty).Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = new MemoryStream(att.Attachment))
                    {
                        EmbeddedFile file;
                        // When conversion fails, control falls through to the raw attachment bytes
                        // below.
                        if (OleDataMso.TryConvert(stream, out file))
                        {
                            return file.Data;
                        }
                    }
                }

                return att.Attachment;
            }
            catch (Exception e)
            {
                throw new BufferAccessException("Exception occurred retrieving attachment data/buffer.", e);
            }
        }

        /// <summary>
        /// Picks a method-specific name first: the subject for embedded messages, the name stored
        /// in the OLE header for OLE storage, and the embedded file title for an attachment whose
        /// Filename is "OleData.mso". If that yields null or empty, it falls back to LongFilename,
        /// then Filename, then DisplayName, then a fixed placeholder. The result always goes
        /// through SanitizeMetadata.
        /// </summary>
        internal static string GetAttachmentName(EmailAttachment att)
        {
            string name = string.Empty;

            if (att.AttachmentMethod == AttachmentMethod.EmbeddedMessage)
            {
                // A null subject is caught by the fallback chain below, so untitled embedded
                // messages end up with a file name or display name.
                name = att.EmbeddedMessage.Subject;
            }
            else if (att.AttachmentMethod == AttachmentMethod.OleStorage)
            {
                // attachments that are OLE Type 1 can have the file name embedded in the OLE header
                try { name = OleAttachmentUtil.GetNameForOleAttachment(null, att.Attachment); } catch { /* Doesn't matter, gets caught lower */ }
            }
            else if ((att.Filename ?? "").Equals("OleData.mso", StringComparison.OrdinalIgnoreCase))
            {
                using (var stream = new MemoryStream(att.Attachment))
                {
                    EmbeddedFile file;
                    if (OleDataMso.TryConvert(stream, out file))
                    {
                        name = file.FileTitle;
                    }
                }
            }

            // The fallback runs only on null or empty. A whitespace-only name from a
            // method-specific branch is kept, while the checks inside use IsNullOrWhiteSpace.
            if (string.IsNullOrEmpty(name))
            {
                // check the LongFilename first because it is typically fully titled
                name = att.LongFilename;

                // name is null or empty check Filename which is typically truncated to 12 characters and this extends the filename with an 8.3 extension
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = att.Filename;
                }

                // if the name is still unset just fill in the Displayname
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = att.DisplayName;
                }

                if (string.IsNullOrWhiteSpace(name))
                {
                    // Guarantees a non-null value, so the SanitizeMetadata call below always has a
                    // string to work on.
                    name = "[Untitled Attachment]";
                }
            }

            return name.SanitizeMetadata();
        }

        /// <summary>
        /// Returns null for anything IsEmbeddedMessage rejects, including an attachment marked
        /// EmbeddedMessage that has no parsed message.
        /// </summary>
        internal static Email GetEmbeddedMessage(EmailAttachment attachment)
        {
            if (IsEmbeddedMessage(attachment))
            {
                return attachment.EmbeddedMessage;
            }

            return null;
        }

        internal static bool IsEmbeddedMessage(EmailAttachment att)
        {
            // Both conditions are required, so callers may dereference EmbeddedMessage whenever
            // this returns true.
            return att.EmbeddedMessage != null && att.AttachmentMethod == AttachmentMethod.EmbeddedMessage;
        }

        /// <summary>
        /// Rejects, in this order: inline images that the HTML or RTF body references, by-reference
        /// attachments whose file is missing on disk, zero-byte ".bin" files, and embedded messages
        /// whose class is in PstMessageClassFilter. Anything else is valid. imgList comes from the
        /// caller so the HTML image sources are parsed only once per message.
        /// </summary>
        internal static bool IsValidFileAttachment(Email parentEmail, ExpanderBase expander, EmailAttachment att, List<String> imgList)
        {
            // An inline-looking image that the body never references still counts as a real
            // attachment and falls through to the other checks.
            if (MailUtil.IsInlineImage(att.MimeTag, att.ContentId, att.ContentLocation))
            {
                var htmlContent = parentEmail.HtmlContent;
                // RTF content defaults to empty, while the HTML content is passed exactly as the
                // email holds it.
                var rtfContent = parentEmail.RtfContent ?? string.Empty;

                if (MailUtil.BodyContainsImageReference(att.ContentId, htmlContent, rtfContent, att.ContentLocation, imgList))
                {
                    return false;
                }
            }

            if (IsMissingLinkedAttachment(att))
            {
                return false;
            }

            // Example: an attachment with a ".bin" file name and Size 0 is dropped, while the same
            // name with Size 10 stays valid.
            if (FileExtensions.GetFileExtensionSafe(att.Filename) == ".bin" && att.Size == 0)
            {
                return false;
            }

            if (IsEmbeddedMessage(att))
            {
                // A null embedded message class is compared as the empty string, so it is filtered
                // only if the filter list contains "".
                if (expander.PstExpanderOptions.PstMessageClassFilter.Contains(att.EmbeddedMessage.MessageClass ?? string.Empty))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Never throws. Errors from DeflateAttachment are recorded on the document as
        /// ListingException entries tagged with the PST expander. Returns true only when the buffer
        /// is non-null and non-empty. On false, buffer may be null (after an error) or an empty
        /// array.
        /// </summary>
        internal static bool TryDeflateAttachment(DpsDocument doc, EmailAttachment att, out Byte[] buffer)
        {
            buffer = null;

            try
            {
                buffer = DeflateAttachment(att);
            }
            catch (BufferAccessException ex)
            {
                doc.Exceptions.Add(new ListingException(Expanders.PstExpander, ex.Message, ex));
            }
            catch (Exception ex1)
            {
                doc.Exceptions.Add(new ListingException(Expanders.PstExpander, ex1.Message, ex1));
            }

            return !buffer.IsNullOrEmpty();
        }

        /// <summary>
        /// Builds an address entry and, as a side effect, rewrites recipient.AddressType to "SMTP"
        /// when an EX recipient already has an SMTP address. SetMessageRecipients depends on that
        /// rewrite. For example, an EX recipient with SmtpAddress set gets smtp filled and x400
        /// empty. An EX recipient without it gets its EmailAddress as x400. Any other type takes
        /// EmailAddress, or SmtpAddress when EmailAddress is null.
        /// </summary>
        private static AddressEntry AddressEntryFromRecipient(Recipient recipient)
        {
            var name = recipient.DisplayName ?? string.Empty;
            var type = recipient.AddressType ?? string.Empty;
            // Only the local copy is sanitized before comparison. The recipient's own AddressType
            // is checked unsanitized in SetMessageRecipients.
            type = type.SanitizeMetadata();

            var smtp = string.Empty;
            var x400 = string.Empty;

            if (type == "EX")
            {
                if (!string.IsNullOrEmpty(recipient.SmtpAddress))
                {
                    smtp = recipient.SmtpAddress;
                    recipient.AddressType = "SMTP";
                }
                else
                {
                    x400 = recipient.EmailAddress ?? string.Empty;
                }
            }
            else
            {
                smtp = recipient.EmailAddress ?? recipient.SmtpAddress ?? string.Empty;
            }

            if (name == smtp)
            {
                smtp = string.Empty;
            }

            if (name == x400)
            {
                x400 = string.Empty;
            }

            return new AddressEntry { DisplayName = name, X400Address = x400, SmtpAdress = smtp };
        }

        /// <summary>
        /// Copies appointment fields. Null strings become empty, enum values become their names,
        /// and times pass through PstUtil.ToValidatedUniversalTime.
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Appointment GetAppointmentData(Email email)
        {
            return new IXVARO.Dps.Mail.Meta.Appointment
            {
                IsRecurring = email.AppointmentData.IsRecurring,
                RecurrencePattern = email.AppointmentData.RecurrencePattern ?? string.Empty,
                RecurrenceType = email.AppointmentData.RecurrenceType.ToString(),
                StartTime = PstUtil.ToValidatedUniversalTime(email.AppointmentData.StartTime),
                EndTime = PstUtil.ToValidatedUniversalTime(email.AppointmentData.EndTime),
                Location = email.AppointmentData.Location ?? string.Empty,
                MeetingStatus = email.AppointmentData.MeetingStatusString,
                IsAllDayEvent = email.AppointmentData.IsAllDayEvent,
            };
        }

        /// <summary>
        /// Chooses the byte encoding for HTML extraction and requires email.HtmlContent to be
        /// present. IsHtmlUTF8Encoded returns an eligibility result and an out flag. When both are
        /// true, three comparisons are tried in order: the string unchanged by a Unicode-to-UTF-8
        /// ConvertString gives UTF-8 bytes, the string equal to its UTF-8 GetEncodedString gives
        /// UTF-8 bytes, and the string equal to its Unicode GetEncodedString gives UTF-16 bytes. If
        /// none matches, PstUtil.GetBytes is used.
        /// </summary>
        private static Byte[] GetByteArrayForExtraction(Email email)
        {
            bool boolTellMeYourLies;
            var eligible = email.HtmlContent.IsHtmlUTF8Encoded(out boolTellMeYourLies);
            if (eligible)
            {
                if (boolTellMeYourLies)
                {
                    var encodedString = DpsStringExtensions.ConvertString(Encoding.Unicode, Encoding.UTF8, email.HtmlContent);
                    if (email.HtmlContent==encodedString)
                    {
                        return Encoding.UTF8.GetBytes(encodedString);
                    }

                    if (email.HtmlContent==DpsStringExtensions.GetEncodedString(Encoding.UTF8,email.HtmlContent))
                    {
                        return Encoding.UTF8.GetBytes(email.HtmlContent);
                    }

                    if (email.HtmlContent==DpsStringExtensions.GetEncodedString(Encoding.Unicode,email.HtmlContent))
                    {
                        return Encoding.Unicode.GetBytes(email.HtmlContent);
                    }

                    return PstUtil.GetBytes(email.HtmlContent);
                }

                // Eligible HTML without the out flag set goes straight to PstUtil.GetBytes.
                return PstUtil.GetBytes(email.HtmlContent);
            }
           
            // Ineligible HTML is encoded as UTF-16 when IsUnicode reports true, and with
            // Globals.EncodingDefault otherwise.
            return email.HtmlContent.IsUnicode() ? Encoding.Unicode.GetBytes(email.HtmlContent) : Globals.EncodingDefault.GetBytes(email.HtmlContent);
        }

        /// <summary>
        /// Copies contact fields with null strings turned into empty and the two anniversary-type
        /// dates validated to universal time.
        /// </summary>
        private static Contact GetContactData(Email email)
        {
            return new Contact
            {
                Company = email.ContactData.Company ?? string.Empty,
                JobTitle = email.ContactData.JobTitle ?? string.Empty,
                DisplayName = email.ContactData.DisplayName ?? string.Empty,
                DisplayNamePrefix = email.ContactData.DisplayNamePrefix ?? string.Empty,
                BusinessAddress = email.ContactData.BusinessAddress ?? string.Empty,
                BusinessHomePage = email.ContactData.BusinessHomePage ?? string.Empty,
                BusinessFax = email.ContactData.BusinessFax ?? string.Empty,
                BusinessPhone = email.ContactData.BusinessPhone ?? string.Empty,
                BusinessPhone2 = email.ContactData.BusinessPhone2 ?? string.Empty,
                CompanyMainPhone = email.ContactData.CompanyMainPhone ?? string.Empty,
                OfficeLocation = email.ContactData.OfficeLocation ?? string.Empty,
                AssistantName = email.ContactData.AssistantName ?? string.Empty,
                AssistantPhone = email.ContactData.AssistantPhone ?? string.Empty,
                CellularPhone = email.ContactData.CellularPhone ?? string.Empty,
                HomeAddress = email.ContactData.HomeAddress ?? string.Empty,
                OtherAddress = email.ContactData.OtherAddress ?? string.Empty,
                HomeFax = email.ContactData.HomeFax ?? string.Empty,
                HomePhone = email.ContactData.HomePhone ?? string.Empty,
                HomePhone2 = email.ContactData.HomePhone2 ?? string.Empty,
                Birthday = PstUtil.ToValidatedUniversalTime(email.ContactData.Birthday),
                Spouse = email.ContactData.Spouse ?? string.Empty,
                WeddingAnniversary = PstUtil.ToValidatedUniversalTime(email.ContactData.WeddingAnniversary),
                PersonalHomePage = email.ContactData.PersonalHomePage ?? string.Empty,
                InstantMessengerAddress = email.ContactData.InstantMessengerAddress ?? string.Empty,
                GovernmentId = email.ContactData.GovernmentId ?? string.Empty,
                CustomerId = email.ContactData.CustomerId ?? string.Empty,
                DepartmentName = email.ContactData.DepartmentName ?? string.Empty,
                ManagerName = email.ContactData.ManagerName ?? string.Empty,
                ContactEmail = email.ContactData.ContactEmail ?? string.Empty,
                ContactEmail2 = email.ContactData.ContactEmail2 ?? string.Empty,
                ContactEmail3 = email.ContactData.ContactEmail3 ?? string.Empty,
                ContactEmailDisplayAs = email.ContactData.ContactEmailDisplayAs ?? string.Empty,
                ContactEmail2DisplayAs = email.ContactData.ContactEmail2DisplayAs ?? string.Empty,
                ContactEmail3DisplayAs = email.ContactData.ContactEmail3DisplayAs ?? string.Empty,
            };
        }

        /// <summary>
        /// Copies journal fields. Null text becomes empty and start and end times are validated to
        /// universal time.
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Journal GetJournalData(Email email)
        {
            return new IXVARO.Dps.Mail.Meta.Journal
            {
                JournalType = email.JournalData.JournalType ?? string.Empty,
                JournalTypeDescription = email.JournalData.JournalTypeDescription ?? string.Empty,
                StartTime = PstUtil.ToValidatedUniversalTime(email.JournalData.StartTime),
                EndTime = PstUtil.ToValidatedUniversalTime(email.JournalData.EndTime),
            };
        }

        /// <summary>
        /// Copies task fields. Enum values are stored as their names and every date passes through
        /// ToValidatedUniversalTime.
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Task GetTaskData(Email email)
        {
            var dps = new IXVARO.Dps.Mail.Meta.Task
            {
                Owner = email.TaskData.Owner ?? string.Empty,
                Ownership = email.TaskData.Ownership.ToString(),
                Delegator = email.TaskData.Delegator ?? string.Empty,
                DelegationState = email.TaskData.DelegationState.ToString(),
                DueDate = PstUtil.ToValidatedUniversalTime(email.TaskData.DueDate),
                StartDate = PstUtil.ToValidatedUniversalTime(email.TaskData.StartDate),
                Status = email.TaskData.Status.ToString(),
                PercentComplete = email.TaskData.PercentComplete,
                IsTaskCompleted = email.TaskData.IsTaskCompleted,
                IsTeamTask = email.TaskData.IsTeamTask,
                ActualWork = email.TaskData.ActualWork,
                TotalWork = email.TaskData.TotalWork,
                CommonStartTime = PstUtil.ToValidatedUniversalTime(email.TaskData.CommonStartTime),
                CommonEndTime = PstUtil.ToValidatedUniversalTime(email.TaskData.CommonEndTime),
            };

            if (email.TaskData.Companies != null)
            {
                // Example: Companies ["A", "B"] becomes "A;B". A null list leaves Companies at
                // whatever the Task type gives it.
                dps.Companies = string.Join(";", email.TaskData.Companies);
            }

            return dps;
        }

        /// <summary>
        /// Adds one MD5 per usable attachment to message.AttachmentMd5Hashes, in attachment order.
        /// For an embedded message, a child document is built with the same metadata and content
        /// steps, hashed by the expander, and its Md5 is added. The by-reference check is not an
        /// else branch, so an embedded message then also reaches DeflateAttachment and adds a
        /// second hash whenever its raw buffer is non-empty.
        /// </summary>
        private static void HashAttachments(DpsEmail message, ExpanderBase expander, Email email)
        {
            // One hasher is reused for every attachment. Md5Hash is read right after each HashFile
            // or HashBytes call, so it always reflects the latest input.
            var hasher = new DefaultHashProvider { Algos = HashAlgorithms.Md5 };

            foreach (var attachment in email.Attachments)
            {
                try
                {
                    if (IsEmbeddedMessage(attachment))
                    {
                        // Filtered message classes skip the whole attachment, including the buffer
                        // hash below, matching IsValidFileAttachment.
                        if (expander.PstExpanderOptions.PstMessageClassFilter.Contains(
                                attachment.EmbeddedMessage.MessageClass ?? string.Empty)) continue;

                        // The child document has an empty name and only the embedded message's
                        // size. It exists only for hashing and is populated by the calls below.
                        var eAttach = message.NewEmbeddedMessageAttachment("", 0,
                            attachment.EmbeddedMessage.Size, string.Empty);
                        SetMessageMetadata(eAttach, expander, attachment.EmbeddedMessage);

                        if (MailUtil.ContentRequired(expander))
                        {
                            SetContent(eAttach, expander, attachment.EmbeddedMessage);
                        }

                        expander.HashMailItem(eAttach);
                        message.AttachmentMd5Hashes.Add(eAttach.Md5);
                    }

                    if (attachment.AttachmentMethod == AttachmentMethod.ByReference)
                    {
                        // A missing linked file is skipped without recording anything. A null or
                        // blank path counts as missing because File.Exists returns false for it.
                        if (!File.Exists(PathFromLinkedAttachment(attachment))) continue;
                        hasher.HashFile(PathFromLinkedAttachment(attachment));
                        message.AttachmentMd5Hashes.Add(hasher.Md5Hash);
                    }
                    else
                    {
                        var buffer = DeflateAttachment(attachment);
                        // A null or empty buffer contributes no hash.
                        if (buffer.IsNullOrEmpty()) continue;
                        hasher.HashBytes(buffer);
                        message.AttachmentMd5Hashes.Add(hasher.Md5Hash);
                    }
                }
                catch (Exception e)
                {
                    // The failure is recorded per attachment and the loop moves on, so one bad
                    // attachment does not stop the others from being hashed.
                    message.Exceptions.Add(new HashingException(
                        "Failed to incorporate attachment content into the email hash. Standard email hashing will still be applied.",
                        e));
                }
            }
        }

        /// <summary>
        /// Attachment hashes are collected before expander.HashMailItem runs on the document, and
        /// only when the message has attachments and RequiredMailHashFields includes AttContent.
        /// Any exception from either step is stored as a HashingException.
        /// </summary>
        private static void HashMailItem(DpsEmail doc, ExpanderBase expander, Email email)
        {
            try
            {
                if (email.Attachments.Count > 0 && (expander.RequiredMailHashFields & MailHashFlags.AttContent) == MailHashFlags.AttContent)
                {
                    HashAttachments(doc, expander, email);
                }

                expander.HashMailItem(doc);
            }
            catch (Exception e)
            {
                doc.Exceptions.Add(new HashingException(e.Message, e));
            }
        }

        private static bool IsMissingLinkedAttachment(EmailAttachment att)
        {
            if (att.AttachmentMethod != AttachmentMethod.ByReference)
            {
                return false;
            }

            // Only by-reference attachments can be missing. Their path comes from
            // PathFromLinkedAttachment, so an empty path also counts as missing.
            return !File.Exists(PathFromLinkedAttachment(att));
        }

        private static string PathFromLinkedAttachment(EmailAttachment att)
        {
            // Same logic has existed in the non-pstnet PST expanders since they were brought into the codebase
            // to make parity with the code paths. There was no formal reason as to why these choices were made
            // as they were. Seems like the pathnames are the better choice over the pathname and not respecting
            // the org chart of the pathname property. Sniff.
            var path = att.LongPathname;
            // Pathname is used when LongPathname is null, empty or whitespace. A null result
            // becomes the empty string so callers never receive null.
            if (string.IsNullOrWhiteSpace(path))
            {
                path = att.Pathname;
            }

            return path ?? string.Empty;
        }

        /// <summary>
        /// Fills in SMTP addresses for recipients that have none, using the raw To, Cc and Bcc
        /// header fields. Each flagged header is split on commas, and each entry is parsed with
        /// MailUtil.TryParseSmtp. The first entry whose first out value equals the recipient's
        /// DisplayName supplies the address. Example: if the second entry of a To header parses to
        /// "Bob" and an address, the To entry named "Bob" that has no SMTP address receives that
        /// address.
        /// </summary>
        private static void SearchForRecipientSmtpAddresses(DpsEmail doc, bool toX400, bool ccX400, bool bccX400)
        {
            // A message with no stored headers has nothing to search, so the Chilkat component is
            // never created.
            if (doc.MessageHeaders.Length <= 0) return;

            using (var mime = new Chilkat.Mime())
            {
                // The component is unlocked before LoadMime, as the Chilkat library requires.
                mime.UnlockComponent(ChilkatBundleKey);
                mime.LoadMime(doc.MessageHeaders);

                // Index 0, 1 and 2 stand for to, cc and bcc. Lists whose flag is false are
                // skipped. For bcc, break ends the loop, which has the same effect as continue on
                // the last pass.
                for (var i = 0; i < 3; ++i)
                {
                    AddressEntryList recipients;
                    string key;

                    if (i == 0)
                    {
                        if (!toX400) continue;
                        key = "to";
                        recipients = doc.To;
                    }
                    else if (i == 1)
                    {
                        if (!ccX400) continue;
                        key = "cc";
                        recipients = doc.Cc;
                    }
                    else
                    {
                        if (!bccX400) break;
                        key = "bcc";
                        recipients = doc.Bcc;
                    }

                    // A missing header field becomes one empty entry instead of a null array.
                    var headerAddresses = (mime.GetHeaderField(key) ?? string.Empty).Split(',');

                    foreach (var recipient in recipients)
                    {
                        // Recipients that already have an SMTP address, from the item itself or an
                        // earlier match, are left untouched.
                        if (!string.IsNullOrEmpty(recipient.SmtpAdress)) continue;

                        foreach (var address in headerAddresses)
                        {
                            string encoding, fixedAddress;
                            if (!MailUtil.TryParseSmtp(address, out encoding, out fixedAddress, true) || encoding != recipient.DisplayName) continue;
                            // The first matching header entry wins, and later entries with the
                            // same display name are ignored.
                            recipient.SmtpAdress = fixedAddress;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For appointments and meeting requests, To recipients become required attendees, Cc
        /// becomes optional and Bcc becomes resources. The document's own To, Cc and Bcc lists are
        /// not filled and no header SMTP search runs.
        /// </summary>
        private static void SetAppointmentAttendees(DpsEmail doc, Email email)
        {
            foreach (var r in email.To)
            {
                doc.AppointmentData.Required.Add(AddressEntryFromRecipient(r));
            }

            foreach (var r in email.Cc)
            {
                doc.AppointmentData.Optional.Add(AddressEntryFromRecipient(r));
            }

            foreach (var r in email.Bcc)
            {
                doc.AppointmentData.Resources.Add(AddressEntryFromRecipient(r));
            }
        }

        /// <summary>
        /// Joins the names of every valid attachment with ";" into DisplayAttachments. When no
        /// attachment qualifies, the existing value is left unchanged.
        /// </summary>
        private static void SetAttachmentDisplayNames(DpsEmail doc, ExpanderBase expander, Email email)
        {
            var displayAttachments = new List<string>();
            // The HTML image sources are parsed once here and shared across all
            // IsValidFileAttachment calls.
            List<String> imgList = MailUtil.LoadImageSourcesFromHtml(email.HtmlContent);
            foreach (var att in email.Attachments)
            {
                if (IsValidFileAttachment(email, expander, att, imgList))
                {
                    string attachmentName = GetAttachmentName(att);
                    displayAttachments.Add(attachmentName);
                }
            }

            if (displayAttachments.Count > 0)
            {
                doc.DisplayAttachments = string.Join(";", displayAttachments.ToArray());
            }
        }

        /// <summary>
        /// Builds two views of the sender. The unprocessed view comes from the raw From name,
        /// address and type. The processed view uses the sent-representing values and falls back to
        /// the unprocessed ones. The processed view is written to doc.From. The unprocessed view
        /// becomes ProxySender when its name or address differs, ignoring case. Example: From.Name
        /// "Assistant" with SentRepresentingName "Manager" gives From "Manager" and ProxySender
        /// "Assistant".
        /// </summary>
        private static void SetFrom(DpsEmail doc, Email email, bool parseForSmtp)
        {
            string encoding;
            string smtp;

            #region Unprocessed Settings

            var unprocessedName = (email.From.Name ?? string.Empty).SanitizeMetadata();
            var unprocessedEmail = (email.From.EmailAddress ?? string.Empty).SanitizeMetadata();
            var unprocessedType = (email.From.AddressType ?? string.Empty).SanitizeMetadata();

            // When the raw address is blank, the name is mined for one. An SMTP-typed name that
            // parses splits into name and address, and an X.400-looking name becomes the address
            // with type EX. An EX name then has its display part extracted.
            if (string.IsNullOrWhiteSpace(unprocessedEmail))
            {
                if (unprocessedType == "SMTP")
                {
                    if (MailUtil.TryParseSmtp(email.From.Name, out encoding, out smtp, false))
                    {
                        unprocessedName = encoding;
                        unprocessedEmail = smtp;
                    }
                    else if (MailUtil.IsX400(email.From.Name))
                    {
                        unprocessedEmail = email.From.Name.SanitizeMetadata();
                        unprocessedType = "EX";
                    }
                }

                if (unprocessedType == "EX" && MailUtil.TryParseX400DisplayName(email.From.Name, out encoding))
                {
                    unprocessedName = encoding;
                }
            }

            // The X.400 value exists only for EX senders. For any other type it is empty.
            var unprocessedX400 = (unprocessedType == "EX" ? unprocessedEmail : string.Empty).SanitizeMetadata();

            #endregion

            #region Processed Settings

            // The engine reports an absent sent-representing value as empty, not null.
            var name = (string.IsNullOrEmpty(email.From.SentRepresentingName) ? unprocessedName : email.From.SentRepresentingName).SanitizeMetadata();
            // When the type is EX, this variable holds X.400 text rather than an SMTP address, and
            // x400Address below copies it from here.
            var smtpAddress = (string.IsNullOrEmpty(email.From.SentRepresentingEmailAddress) ? unprocessedEmail : email.From.SentRepresentingEmailAddress).SanitizeMetadata();
            var type = (string.IsNullOrEmpty(email.From.SentRepresentingAddressType) ? unprocessedType : email.From.SentRepresentingAddressType).SanitizeMetadata();

            // The same recovery as above runs on the sent-representing values, but only when they
            // have a name and no address.
            if (string.IsNullOrWhiteSpace(email.From.SentRepresentingEmailAddress)
                && !string.IsNullOrWhiteSpace(email.From.SentRepresentingName))
            {
                if (type == "SMTP")
                {
                    if (MailUtil.TryParseSmtp(email.From.SentRepresentingName, out encoding, out smtp, false))
                    {
                        name = encoding;
                        smtpAddress = smtp;
                    }
                    else if (MailUtil.IsX400(email.From.SentRepresentingName))
                    {
                        smtpAddress = email.From.SentRepresentingName.SanitizeMetadata();
                        type = "EX";
                    }
                }

                if (type == "EX" && MailUtil.TryParseX400DisplayName(email.From.SentRepresentingName, out encoding))
                {
                    name = encoding;
                }
            }

            var x400Address = (type == "EX" ? smtpAddress : string.Empty).SanitizeMetadata();

            #endregion

            // Header values replace the item's values only when header parsing is enabled and at
            // least one view is not SMTP. Empty header results keep the current values.
            if (parseForSmtp)
            {
                if (unprocessedType != "SMTP" || type != "SMTP")
                {
                    string from;
                    string fromEmail;
                    string sender;
                    string senderEmail;
                    PstUtil.ExtractSenderFieldsFromHeaders(doc, unprocessedType, type, out from, out fromEmail, out sender, out senderEmail);

                    if (!string.IsNullOrEmpty(from))
                    {
                        unprocessedName = from;
                    }

                    if (!string.IsNullOrEmpty(fromEmail))
                    {
                        unprocessedEmail = fromEmail;
                    }

                    if (!string.IsNullOrEmpty(sender))
                    {
                        name = sender;
                    }

                    if (!string.IsNullOrEmpty(senderEmail))
                    {
                        smtpAddress = senderEmail;
                    }
                }
            }

            // The domain is derived before the deduplication below, so an address that equals the
            // display name (and is then blanked) still provides the domain.
            doc.FromDomain = MailUtil.DomainFromAddress(smtpAddress);
            if (string.IsNullOrWhiteSpace(doc.FromDomain))
            {
                doc.FromDomain = MailUtil.DomainFromAddress(x400Address);
            }

            if (string.IsNullOrWhiteSpace(doc.FromDomain))
            {
                doc.FromDomain = MailUtil.DomainFromAddress(smtpAddress);
            }

            if (string.IsNullOrWhiteSpace(doc.FromDomain))
            {
                doc.FromDomain = MailUtil.DomainFromAddress(x400Address);
            }


            // Addresses identical to their display name are dropped, the same rule
            // AddressEntryFromRecipient applies to recipients.
            if (unprocessedName == unprocessedEmail)
            {
                unprocessedEmail = string.Empty;
            }

            if (unprocessedName == unprocessedX400)
            {
                unprocessedX400 = string.Empty;
            }

            if (name == smtpAddress)
            {
                smtpAddress = string.Empty;
            }

            if (name == x400Address)
            {
                x400Address = string.Empty;
            }

            doc.From.DisplayName = name;
            doc.From.X400Address = x400Address;
            doc.From.SmtpAdress = smtpAddress;

            // The comparison uses the current culture and ignores case. X.400 differences alone
            // never create a ProxySender.
            if (!name.Equals(unprocessedName, StringComparison.CurrentCultureIgnoreCase)
                || !smtpAddress.Equals(unprocessedEmail, StringComparison.CurrentCultureIgnoreCase))
            {
                doc.From.ProxySender = new AddressEntry
                {
                    DisplayName = unprocessedName,
                    X400Address = unprocessedX400,
                    SmtpAdress = unprocessedEmail
                };
            }
        }

        /// <summary>
        /// Sets identification, scalar message fields and the type-specific data, then the sender,
        /// recipients and attachment names. Appointment, journal, task and contact data come from
        /// the email only when the class matches, and defaults are used otherwise, so none of them
        /// is left unset. Sensitivity is remapped so that 0 becomes 3 and any other value n becomes
        /// n−1, for example 1 becomes 0 and 3 becomes 2.
        /// </summary>
        private static void SetMessageMetadata(DpsEmail doc, ExpanderBase expander, Email email)
        {
            doc.AppliedProcesses |= SubProcessFlags.Identify;
            // Loose email files keep their existing type fields. Other documents are typed as MIME
            // when FileCat is MailFileMime and as Outlook messages otherwise.
            if (!doc.FileCat.IsLooseEmail())
            {
                doc.FileType = doc.FileCat == FileCategory.MailFileMime
                    ? WellKnownFileType.InternetMessageMime
                    : WellKnownFileType.MsOutlookMessage;

                var fileIdentificationResult = FileIdentificationFactory.CreateFileIdentificationProvider()
                    .IdentifyFileType(doc.FileType);

                doc.FileTypeDesc = fileIdentificationResult.FileTypeDescription;
                doc.MimeType = fileIdentificationResult.MimeType;
            }

            doc.MessageClass = email.MessageClass?.ToUpper() ?? string.Empty;
            doc.Subject = (email.Subject ?? string.Empty).Trim().SanitizeMetadata();
            doc.SubjectPrefix = (email.SubjectPrefix ?? string.Empty).SanitizeMetadata();
            // A size already set on the document, for example by the container listing, is kept.
            if (doc.Size == 0)
            {
                doc.Size = email.Size;
            }

            doc.IntMsgId = email.InternetMessageId ?? string.Empty;
            doc.ConversationTopic = email.ConversationTopic ?? string.Empty;
            // Stored before SetFrom and SetMessageRecipients run, because both may parse these
            // headers for SMTP addresses.
            doc.MessageHeaders = email.MessageHeaders ?? string.Empty;
            doc.ConversationIndex = email.ConversationIndex ?? string.Empty;
            doc.InReplyToId = email.InReplyToId ?? string.Empty;
            doc.Read = email.Read;
            doc.UnSent = email.Unsent;
            // This value has bitmask like options
            doc.FlagIcon = email.FlagIcon;
            doc.DeliveryReceipt = email.DeliveryReceipt;
            doc.ReadReciept = email.ReadReceipt;
            doc.Sent = PstUtil.ToValidatedUniversalTime(email.Sent);
            doc.Received = PstUtil.ToValidatedUniversalTime(email.Received);
            doc.LastMod = PstUtil.ToValidatedUniversalTime(email.LastModified);
            doc.LastAuthor = email.Author ?? string.Empty;
            if (email.Keywords != null)
            {
                doc.Keywords = string.Join(";", email.Keywords);
            }

            // Categories always mirrors Keywords, including when Keywords was not changed above.
            doc.Categories = doc.Keywords;
            // this offset of the enum to the DPS decided to retain the value of original implementation
            doc.Sensitivity = email.Sensitivity == 0 ? 3 : email.Sensitivity - 1;
            doc.Importance = email.Importance;
            doc.MessageCodePage = email.MessageCodePage;
            doc.IconIndex = email.IconIndex;
            doc.FlagDueBy = PstUtil.ToValidatedUniversalTime(email.FlagDueBy);
            doc.FlagStatus = email.FlagStatus ?? string.Empty;
            doc.LastVerbExecuted = email.LastVerbExecutedString;
            doc.LastVerbExecutionTime = PstUtil.ToValidatedUniversalTime(email.LastVerbExecutionTime);
            doc.IsPrivate = email.IsPrivate;
            doc.Label = email.Label;
            // Appointment detection goes through PstUtil.IsAppointment, while the other three
            // types are chosen by MessageClassMapping.
            doc.AppointmentData = PstUtil.IsAppointment(doc) ? GetAppointmentData(email) : GetDefaultAppointmentData();
            doc.JournalData = doc.MessageClassMapping == MessageClassMappings.Journal? GetJournalData(email):GetDefaultJournalData();
            doc.TaskData = doc.MessageClassMapping == MessageClassMappings.Task? GetTaskData(email): GetDefaultTaskData();
            doc.ContactData = doc.MessageClassMapping == MessageClassMappings.Contact? GetContactData(email): GetDefaultContactData();
           
            // The sender is set first because appointments copy doc.From as their organizer in the
            // switch below.
            SetFrom(doc, email, expander.ParseHeadersForSmtpAddresses);
            switch (doc.MessageClassMapping)
            {
                case MessageClassMappings.Appointment:
                case MessageClassMappings.MeetingRequest:
                {
                    // Entities for Appointments and Meeting requests
                    doc.AppointmentData.Organizer = doc.From;
                    SetAppointmentAttendees(doc, email);
                    break;
                }

                default:
                {
                    // Only non-appointment items fill To, Cc and Bcc and may trigger the header
                    // SMTP search.
                    SetMessageRecipients(doc, email, expander.ParseHeadersForSmtpAddresses);
                    break;
                }
            }

            SetAttachmentDisplayNames(doc, expander, email);
        }

        /// <summary>
        /// The default appointment has empty strings, default DateTime values, empty attendee lists
        /// and the status names "NonMeeting" and "None".
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Appointment GetDefaultAppointmentData()
        {
            return new IXVARO.Dps.Mail.Meta.Appointment
            {
                AppointmentType = string.Empty,
                EndTime = new DateTime(),
                StartTime = new DateTime(),
                IsAllDayEvent = false,
                IsRecurring = false,
                Location = string.Empty,
                MeetingStatus = "NonMeeting",
                Optional = new AddressEntryList(),
                Organizer = new AddressEntry(),
                RecurrencePattern = string.Empty,
                RecurrenceType = "None",
                Required = new AddressEntryList(),
                Resources = new AddressEntryList()
            };
        }

        /// <summary>
        /// Every text field of the default contact is empty and both dates are default DateTime
        /// values.
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Contact GetDefaultContactData()
        {
            return new IXVARO.Dps.Mail.Meta.Contact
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
                WeddingAnniversary = new DateTime()
            };
        }

        /// <summary>
        /// The default journal has empty type text and default start and end times.
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Journal GetDefaultJournalData()
        {
            return new IXVARO.Dps.Mail.Meta.Journal
            {
                EndTime = new DateTime(),
                JournalType = string.Empty,
                JournalTypeDescription = string.Empty,
                StartTime = new DateTime()
            };
        }

        /// <summary>
        /// The default task uses zero counts, default dates, empty text and the status names "None"
        /// and "NotStarted".
        /// </summary>
        private static IXVARO.Dps.Mail.Meta.Task GetDefaultTaskData()
        {
            return new IXVARO.Dps.Mail.Meta.Task
            {
                ActualWork = 0,
                CommonEndTime = new DateTime(),
                CommonStartTime = new DateTime(),
                Companies = string.Empty,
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
                TotalWork = 0,
            };
        }

        /// <summary>
        /// Passed to Chilkat's UnlockComponent in SearchForRecipientSmtpAddresses each time a
        /// header set is parsed.
        /// </summary>
        private const string ChilkatBundleKey = "CHILKAT_UNLOCK_CODE_PLACEHOLDER";
    }
}
