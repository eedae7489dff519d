/*
 * Expands an iCalendar appointment into a listing of its attachments, or extracts one attachment
 * from it. ExpandAll reads the parent's bytes twice through one stream: first for Aspose to load
 * the Appointment, then, after rewinding, for a line scan that collects the first VEVENT's
 * properties. A parent that is not yet an email is replaced by an email document. Calendar
 * properties are then applied, and each attachment is listed under the next offset and run through
 * ProcessFileAttachment. ExtractFile instead follows a UriNavigator to a single attachment chosen
 * by its 1-based locator. The static constructor sets the Aspose.Email license before any of this
 * runs.
 */
using Aspose.Email.Calendar;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Attachment = Aspose.Email.Attachment;
using Extensions = VELMELIA.GenUtils.Windows.FileExtensions;

namespace IXVARO.Dps.Mail
{
    public class IcsExpander : ExtractableNativesExpanderBase
    {
        /// <summary>
        /// Runs once before the type is first used, so the license is in place before any
        /// Appointment.Load call in this class.
        /// </summary>
        static IcsExpander()
        {
            using (Stream asposeLicense = Util.GetAsposeLicenseStream())
                new Aspose.Email.License().SetLicense(asposeLicense);
        }

        public override Expanders ExpanderType
        {
            get { return Expanders.IcsExpander; }
        }

        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            // ExtractFile builds the same options, so listing and extraction parse a calendar the
            // same way.
            AppointmentLoadOptions options = new AppointmentLoadOptions
                { DetectEncoding = true, IgnoreSmtpAddressCheck = true };

            try
            {
                Appointment calendar;
                Dictionary<string, string> calendarContent;
                using (var icsStream = parent.WorkingFile.OpenRead(parentBuffer, 8096))
                {
                    calendar = Appointment.Load(icsStream, options);
                    // Appointment.Load leaves the stream somewhere past the start, so it is
                    // rewound first; without the seek the text scan would begin wherever the
                    // loader stopped.
                    icsStream.Seek(0, SeekOrigin.Begin);
                    calendarContent = ExtractCalendarContent(icsStream);
                }

                // A non-email parent is swapped for an email built from it. For a nested item that
                // has already been listed, the most recently listed entry is overwritten so the
                // listing holds the email form.
                if (!(parent is DpsEmail))
                {
                    parent = parent.NewEmailFromFile();
                    if (parent.Depth > 0 && ExpandedItems.Count > 0)
                        ExpandedItems[ExpandedItems.Count - 1] = parent;
                }

                ExpandAllFromCalendar((DpsEmail)parent, calendar, calendarContent);

                // Top-level documents, and runs that do not write natives to disk, stop here; only
                // nested calendars get their bytes saved.
                if (parent.Depth == 0 || !ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk) 
                    return;

                SaveMessageAsBytesToDisk(parentBuffer, parent);
                // Copies the saved path onto the last listed entry with the parent's full path so
                // the listing record matches the parent. If no entry matches, Last throws and the
                // catch below records the error.
                ExpandedItems.Last(e => e.FullPath == parent.FullPath).ExtractedNativeFilePath = parent.ExtractedNativeFilePath;
            }
            catch (Exception ex)
            {
                // Any failure from loading through saving is added to the parent's exceptions as
                // an ICS expand parse error rather than thrown to the caller.
                parent.Exceptions.Add(new ParseException(FileCategory.Ics, SubProcessFlags.Expand,
                    "Failed to convert buffer to Aspose.Email.Calendar.Appointment", ex));
            }
        }

        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            Appointment calendar;
            var options = new AppointmentLoadOptions { DetectEncoding = true, IgnoreSmtpAddressCheck = true };
            // A supplied buffer takes precedence; the file path is read only when no buffer is
            // given.
            if (parentBuffer != null)
            {
                using (MemoryStream readStream = new MemoryStream(parentBuffer))
                    calendar = Appointment.Load(readStream, options);
            }
            else
            {
                using (var icsStream = parentFilePath.OpenRead(null, 8096))
                    calendar = Appointment.Load(icsStream, options);
            }
            ExtractAttachment(calendar, navigator);
        }

        /// <summary>
        /// Runs the enabled sub-processes on one attachment in a fixed order: hash, identify,
        /// metadata, decryption, staging, content, nested expansion. Decrypt takes the buffer by
        /// ref, so every step after it sees the decrypted bytes.
        /// </summary>
        protected void ProcessFileAttachment(DpsEmail parentDoc, DpsDocument doc, byte[] docBuffer)
        {
            // Hashing needs both the Hash flag and HashEmailAttachments.
            if (this.ListingSubProcesses.HasFlag(SubProcessFlags.Hash)
                && this.HashEmailAttachments)
                this.HashDocument(doc, docBuffer);

            if (this.ListingSubProcesses.HasFlag(SubProcessFlags.Identify))
                this.IdentifyFiletype(doc, docBuffer);

            if (this.ListingSubProcesses.HasFlag(SubProcessFlags.Meta))
            {
                this.ExtractMetadata(doc, docBuffer);

                // When the document is flagged encrypted, it is decrypted and its metadata is read
                // a second time from the new bytes.
                if (doc.IsEncrypted == true)
                {
                    this.Decrypt(doc, ref docBuffer, true);
                    this.ExtractMetadata(doc, docBuffer);
                }
            }
            else if (this.IsEncrypted(doc, docBuffer))
            {
                this.Decrypt(doc, ref docBuffer, true);
            }

            this.StageContainerForCaching(doc, docBuffer);

            if (this.ListingSubProcesses.HasFlag(SubProcessFlags.Content) &&
                this.IsEligibleForContentExtraction(doc, docBuffer))
            {
                this.ExtractContent(doc, docBuffer, false);
            }

            if (this.IsExpandable(doc, null))
            {
                var expander = this.CreateSubExpander(doc, null);
                // An expander that cannot take buffered input gets the bytes stored through
                // PutBuffer and is then called with a null buffer.
                if (!expander.SupportsBufferedInput && docBuffer != null)
                {
                    this.PutBuffer(doc, docBuffer);
                    docBuffer = null;
                }

                expander.ExpandAll(doc, docBuffer);
                VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(expander);
            }
        }

        /// <summary>
        /// Returns property name → value for the first VEVENT only. Scanning starts on the line
        /// after BEGIN:VEVENT and stops at the first BEGIN:VALARM, END:VEVENT or END:VCALENDAR, so
        /// alarm properties are left out. A line starts a property when the text before its first
        /// colon, cut at the first semicolon, has at least three characters, all upper-case letters
        /// or hyphens. Other lines are appended to the last property with a newline. Example:
        /// "SUMMARY;LANGUAGE=en:Team sync" stores SUMMARY = "Team sync", and a following " call"
        /// line makes it "Team sync" + newline + " call".
        /// </summary>
        private static Dictionary<string, string> ExtractCalendarContent(Stream s)
        {
            Dictionary<string, string> content = new Dictionary<string, string>();
            bool processContent = false;
            bool endOfContent = false;
            string token = string.Empty;

            using (var reader = new StreamReader(s))
            {
                while (true)
                {
                    string line = reader.ReadLine();

                    if (line == null)
                        break;

                    // End markers are checked before parsing, so the terminating line itself is
                    // never stored.
                    if (processContent && (line == "BEGIN:VALARM" || line == "END:VEVENT" || line == "END:VCALENDAR"))
                        endOfContent = true;

                    if (processContent && !endOfContent)
                    {
                        var idx = line.IndexOf(":", StringComparison.CurrentCulture);
                        // An index below 3 means the colon is too early for a name, and the line
                        // is treated as a continuation; parameters after the first semicolon are
                        // dropped.
                        var t = idx >= 3 ? line.Substring(0, idx).Split(';')[0] : string.Empty;
                        if (t.Length >= 3 && t.All(ch => Char.IsUpper(ch) || ch == '-'))
                        {
                            token = t;
                            if (token != "BEGIN" && token != "END")
                            {
                                // The value is everything after the first colon, including any
                                // further colons. A repeated name keeps only its last value.
                                var c = line.Substring((idx = idx + 1));
                                if (content.ContainsKey(token))
                                    content[token] = c;
                                else
                                    content.Add(token, c);
                            }
                        }
                        else if (!string.IsNullOrEmpty(token))
                            content[token] += Environment.NewLine + line;
                    }

                    // This is set after the parse step, so the BEGIN:VEVENT line itself is never
                    // parsed as content.
                    if (!processContent && line == "BEGIN:VEVENT")
                        processContent = true;

                    if (endOfContent)
                        break;
                }
            }
            return content;
        }

        /// <summary>
        /// Applies the calendar's properties to the email, then expands the attachments in order,
        /// stopping quietly when cancelled. An exception is recorded on the email as a listing
        /// error, and attachments not yet reached are not listed.
        /// </summary>
        private void ExpandAllFromCalendar(DpsEmail parentAppt, Appointment calendar, Dictionary<string, string> calendarContent)
        {
            try
            {
                AsposeIcsUtil.SubProcessCalendar(parentAppt, this, calendar, calendarContent);

                foreach (Attachment attach in calendar.Attachments)
                {
                    if (this.Cancelled)
                        return;
                    this.ExpandAttachment(parentAppt, attach);
                }
            }
            catch (Exception ex)
            {
                parentAppt.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
                return;
            }
        }

        /// <summary>
        /// Lists the attachment with its content stream length as its size. When any sub-process is
        /// enabled, it reads the bytes and uses their count as the size. Null or empty data leaves
        /// the entry listed but unprocessed.
        /// </summary>
        private void ExpandAttachment(DpsEmail parentAppt, Attachment attach)
        {
            var name = attach.Name;
            var size = (long)attach.ContentStream.Length;
            var doc = parentAppt.NewFileAttachment(++this.CurrentOffset, name, size);

            this.DocumentExpanded(doc);

            if (this.ListingSubProcesses == SubProcessFlags.None)
                return;
            
            var attData = AsposeIcsUtil.GetAttachmentAsByteArray(attach);
            bool hasData = !attData.IsNullOrEmpty();

            if (hasData)
                doc.Size = attData.Length;

            if (hasData)
            {
                this.ProcessFileAttachment(parentAppt, doc, attData);
            }
        }

        /// <summary>
        /// The locator is a 1-based attachment index, so locator "2" selects Attachments[1]. At an
        /// end point the attachment is saved to the output file. Otherwise the navigator advances,
        /// and a FileExtractor-style pass by FileExpander continues from the attachment bytes, with
        /// the next point's output file as the parent path.
        /// </summary>
        private void ExtractAttachment(Appointment calendar, UriNavigator navigator)
        {
            if (this.Cancelled)
                return;

            var currentIdx = Convert.ToInt32(navigator.CurrentPoint.Locator);

            var att = calendar.Attachments[currentIdx - 1];

            if (navigator.IsEndPoint)
            {
                att.Save(navigator.OutputFile);
            }
            else
            {
                byte[] attData = AsposeIcsUtil.GetAttachmentAsByteArray(att);

                navigator.CurrentPointIndex++;
                var parentFilePath = navigator.CurrentPoint.OutputFile;

                using (var fileExpander = new FileExpander())
                    fileExpander.ExtractFile(parentFilePath, attData, navigator, true, false);
            }
        }
    }
}
