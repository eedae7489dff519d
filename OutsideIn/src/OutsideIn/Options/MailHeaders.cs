using System;
using System.Collections.Generic;

namespace OutsideIn.Options
{
    /// <summary>
    /// Use to define the headers export in a .msg document. We handle valid enums for this folder.
    /// Additionally we allow for arbitrary values as they are defined by the IPM standards.
    /// </summary>
    public class MailHeaders
    {
        /// <summary>
        /// All four header tables stay null until the first matching Include, Exclude or SetHeader
        /// call, so readers of the public properties must handle null.
        /// </summary>
        Dictionary<MailHeaders.MailTypeValue, List<MailHeaders.MailHeaderValue>>
            m_visibleStandardHeadersList = null;
        Dictionary<MailHeaders.MailTypeValue, List<MailHeaders.MailHeaderValue>>
            m_hiddenStandardHeadersList = null;
        /// <summary>
        /// Keyed by message type, then by original header name, with the replacement name as the
        /// value.
        /// </summary>
        Dictionary<MailHeaders.MailTypeValue, Dictionary<string, string>>
            m_visibleCustomHeadersList = null;
        /// <summary>
        /// Keyed by message type; each list holds header names to leave out, and the same name may
        /// appear more than once.
        /// </summary>
        Dictionary<MailHeaders.MailTypeValue, List<string>>
            m_hiddenCustomHeadersList = null;

        /// <summary>
        /// The standard mail header fields.
        /// </summary>
        public enum MailHeaderValue
        {
            /// <summary>
            /// The member values run without gaps from 79466 to 79688; they are passed on as
            /// numbers, so existing values must not be renumbered.
            /// </summary>
            To = 79466,
            Cc = 79467,
            Bcc = 79468,
            Subject = 79469,
            Msgflag = 79470,
            /// <summary>
            /// Indicates the current flag status of the item. The flag status can indicate that the user has marked an item for follow-up action or that an item has been marked complete.
            /// </summary>
            FlagStatus = 79471,
            Expires = 79472,
            Categories = 79473,
            Importance = 79474,
            Sensitivity = 79475,
            Location = 79476,
            Fullname = 79477,
            Jobtitle = 79478,
            Company = 79479,
            Email = 79480,
            Webpage = 79481,
            Workphone = 79482,
            Homephone = 79483,
            From = 79484,
            Attachment = 79485,
            AttachmentSize = 79486,
            /// <summary>
            /// A set of strings that combines the file name, file type, and content type for the attachments on this item.
            /// </summary>
            AttachmentInfo = 79487,
            RTFbody = 79488,
            Received = 79489,
            Size = 79490,
            Lastmodified = 79491,
            Newsgroups = 79492,
            SubmitTime = 79493,
            /// <summary>
            /// A Boolean value indicating whether the receiving user's address appears in the To and Cc lines of the message.
            /// </summary>
            CcMe = 79494,
            AlternateRecipientAllowed = 79495,
            ClientSubmitTime = 79496,
            CreationTime = 79497,
            ConversationIndex = 79498,
            ConversationTopic = 79499,
            MessageSubmissionId = 79500,
            MessageClass = 79501,
            /// <summary>
            /// Indicates whether a sender would like to receive a report confirming the successful delivery of a message.
            /// </summary>
            OriginatorDeliveryReportRequested = 79502,
            /// <summary>
            /// If true the outlook client will display the delivery receipt controls.
            /// </summary>
            ReadReceiptRequested = 79503,
            /// <summary>
            /// The Microsoft Messaging API (MAPI) representing-address type of the original message recipient.
            /// </summary>
            RcvdRepresentingAddrtype = 79504,
            /// <summary>
            /// The e-mail address of the original message recipient when the message recipient is an alternate recipient.
            /// </summary>
            RcvdRepresentingEmailAddress = 79505,
            /// <summary>
            /// The address entry for the current recipient of the original message when the message recipient is an alternate recipient.
            /// </summary>
            RcvdRepresentingEntryid = 79506,
            /// <summary>
            /// A string containing the name of the original recipient on whose behalf an alternate recipient is receiving a delegate copy of the message.
            /// </summary>
            RcvdRepresentingName = 79507,
            /// <summary>
            /// The search key for the original recipient.
            /// </summary>
            RcvdRepresentingSearchKey = 79508,
            /// <summary>
            /// The MAPI address type of the user who received the message.
            /// </summary>
            ReceivedByAddrtype = 79509,
            /// <summary>
            /// The e-mail address of the user who received the message.
            /// </summary>
            ReceivedByEmailAddress = 79510,
            /// <summary>
            /// The address entry of the user who received the message.
            /// </summary>
            ReceivedByEntryid = 79511,
            /// <summary>
            /// The name of the user who received the message.
            /// </summary>
            ReceivedByName = 79512,
            /// <summary>
            /// The search key of the user who received the message.
            /// </summary>
            ReceivedBySearchKey = 79513,
            RtfInSync = 79514,
            RtfSyncBodyCount = 79515,
            RtfSyncBodyCrc = 79516,
            RtfSyncBodyTag = 79517,
            /// <summary>
            /// Specifies the prefix text for the message's rich text representation.
            /// </summary>
            RtfSyncPrefixCount = 79518,
            /// <summary>
            /// Specifies the suffix text for the message's rich text representation.
            /// </summary>
            RtfSyncTrailingCount = 79519,
            /// <summary>
            /// The session-unique named-property key for the message.
            /// </summary>
            SearchKey = 79520,
            /// <summary>
            /// The MAPI address type of the sender.
            /// </summary>
            SenderAddrtype = 79521,
            /// <summary>
            /// The e-mail address of the user who sent the message.
            /// </summary>
            SenderEmailAddress = 79522,
            /// <summary>
            /// The entry identifier of the user who sent the message.
            /// </summary>
            SenderEntryid = 79523,
            /// <summary>
            /// The name of the user who sent the message.
            /// </summary>
            SenderName = 79524,
            /// <summary>
            /// The search key of the user who sent the message.
            /// </summary>
            SenderSearchKey = 79525,
            /// <summary>
            /// The MAPI address type of the user on whose behalf the message was sent.
            /// </summary>
            SentRepresentingAddrtype = 79526,
            /// <summary>
            /// The e-mail address of the user on whose behalf the message was sent.
            /// </summary>
            SentRepresentingEmailAddress = 79527,
            /// <summary>
            /// The address entry of the user on whose behalf the message was sent.
            /// </summary>
            SentRepresentingEntryid = 79528,
            /// <summary>
            /// The search key of the user on whose behalf the message was sent.
            /// </summary>
            SentRepresentingSearchKey = 79529,
            TransportMessageHeaders = 79530,
            /// <summary>
            /// Indicates the priority level of a message.
            /// </summary>
            Priority = 79531,
            /// <summary>
            /// Indicates whether the message was sent automatically by the mail transport.
            /// </summary>
            AutoForwarded = 79532,
            /// <summary>
            /// The time after which the provider should submit the message to the first server for eventual delivery to the recipient.
            /// </summary>
            DeferredDeliveryTime = 79533,
            /// <summary>
            /// The date and time at which the message may be deleted from the provider if it remains unsent.
            /// </summary>
            ExpiryTime = 79534,
            /// <summary>
            /// Specifies the time by which the message, if previously deferred, should have been delivered.
            /// </summary>
            LatestDeliveryTime = 79535,
            /// <summary>
            /// Indicates whether recipients can be reassigned.
            /// </summary>
            RecipientReassignmentProhibited = 79536,
            /// <summary>
            /// The date and time at which the recipient replied to the message.
            /// </summary>
            ReplyTime = 79537,
            /// <summary>
            /// A value that is used in report message identification.
            /// </summary>
            ReportTag = 79538,
            ResponseRequested = 79539,
            ReplyRequested = 79540,
            /// <summary>
            /// Indicates whether Exchange deletes the message from the Sent Items folder when the message is sent.
            /// </summary>
            DeleteAfterSubmit = 79541,
            /// <summary>
            /// The language for the message.
            /// </summary>
            MessageLocaleId = 79542,
            /// <summary>
            /// The name of the creator of the message.
            /// </summary>
            CreatorName = 79543,
            /// <summary>
            /// The entry identifier of the creator of the message.
            /// </summary>
            CreatorEntryid = 79544,
            /// <summary>
            /// The name of the last user to modify the message.
            /// </summary>
            LastModifierName = 79545,
            /// <summary>
            /// The entry identifier of the last user to modify the message.
            /// </summary>
            LastModifierEntryid = 79546,
            /// <summary>
            /// The message's long article number.
            /// </summary>
            InternetArticleNumber = 79547,
            NtSecurityDescriptor = 79548,
            TrustSender = 79549,
            /// <summary>
            /// A string that uniquely identifies the message.
            /// </summary>
            InternetMessageId = 79550,
            AttrHidden = 79551,
            AttrSystem = 79552,
            AttrReadonly = 79553,
            InternetCpid = 79554,
            MessageCodepage = 79555,
            SenderFlags = 79556,
            SentRepresentingFlags = 79557,
            RcvdByFlags = 79558,
            RcvdRepresentingFlags = 79559,
            InetMailOverrideFormat = 79560,
            MsgEditorFormat = 79561,
            ProfileConnectFlags = 79562,
            SentRepresentingName = 79563,
            Entryid = 79564,
            NormalizedSubject = 79565,
            Attendees = 79566,
            Reqattendee = 79567,
            Optattendee = 79568,
            Fileas = 79569,
            Displayas = 79570,
            Title = 79571,
            Suffix = 79572,
            Nickname = 79573,
            Profession = 79574,
            Department = 79575,
            /// <summary>
            /// Text describing the user's office location. For example, "1/2345".
            /// </summary>
            Office = 79576,
            Anniversary = 79577,
            Birthdate = 79578,
            Assistantsname = 79579,
            Spousesname = 79580,
            Managersname = 79581,
            Businessaddress = 79582,
            /// <summary>
            /// The user's business telephone number.
            /// </summary>
            Businessphone = 79583,
            /// <summary>
            /// The mailing address for the user's home.
            /// </summary>
            Homeaddress = 79584,
            /// <summary>
            /// The mailing address for the user's other address.
            /// </summary>
            Otheraddress = 79585,
            /// <summary>
            /// The user's mobile phone number.
            /// </summary>
            Mobilephone = 79586,
            /// <summary>
            /// The user's business fax number.
            /// </summary>
            Businessfax = 79587,
            /// <summary>
            /// The instant messaging (IM) address for the contact.
            /// </summary>
            Imaddress = 79588,
            Internetfreebusyaddr = 79589,
            Remindertopic = 79590,
            Contacts = 79591,
            Callbackphone = 79592,
            First = 79593,
            Family = 79594,
            Telenumber = 79595,
            Businessphone2 = 79596,
            Radiophone = 79597,
            Carphone = 79598,
            /// <summary>
            /// The user's phone number in addition to phone numbers already specified (Business, Home, and Mobile).
            /// </summary>
            Otherphone = 79599,
            Pagerphone = 79600,
            Otherfax = 79601,
            Homefax = 79602,
            Telexphone = 79603,
            Isdn = 79604,
            Assistantphone = 79605,
            Homephone2 = 79606,
            Middle = 79607,
            Ttyttdphone = 79608,
            Gender = 79609,
            Personalhomepage = 79610,
            Companyphone = 79611,
            /// <summary>
            /// Text describing the city component of the user's primary address.
            /// </summary>
            Homecity = 79612,
            Homecountry = 79613,
            Postalcode = 79614,
            Homestate = 79615,
            /// <summary>
            /// Text describing the street component of a primary address.
            /// </summary>
            Homestreet = 79616,
            Homepobox = 79617,
            /// <summary>
            /// Text describing the city component of the user's other address.
            /// </summary>
            Othercity = 79618,
            Othercountry = 79619,
            Otherpostalcode = 79620,
            Otherstate = 79621,
            Otherstreet = 79622,
            Otherpobox = 79623,
            Businessstreet = 79624,
            Businesscity = 79625,
            Businessstate = 79626,
            Businesspostalcode = 79627,
            Businesscountry = 79628,
            Businesspobox = 79629,
            Displayas2 = 79630,
            Email2 = 79631,
            Displayas3 = 79632,
            Email3 = 79633,
            /// <summary>
            /// The start time of the event or task in GMT date and time; for example 20010828T203000Z, which equates to 8/28/01 2:30:00 PM GMT.
            /// </summary>
            Dtstart = 79634,
            /// <summary>
            /// The end time of the event or task in GMT date and time.
            /// </summary>
            Dtend = 79635,
            /// <summary>
            /// The start time of the event or task, expressed in terms of the user's local time zone.
            /// </summary>
            Start = 79636,
            /// <summary>
            /// The duration of the event or task, in hours or days; for example, D3 means three days in duration.
            /// </summary>
            Duration = 79637,
            Accureattype1 = 79638,
            EntryType = 79639,
            /// <summary>
            /// The status of the task: not started, in progress, completed, waiting for someone else, or deferred.
            /// </summary>
            Status = 79640,
            /// <summary>
            /// The percent completion of the task.
            /// </summary>
            PercentComplete = 79641,
            /// <summary>
            /// The start date for the task.
            /// </summary>
            StartDate = 79642,
            /// <summary>
            /// The date the task is due.
            /// </summary>
            DueDate = 79643,
            /// <summary>
            /// The date and time the task was marked complete.
            /// </summary>
            Completed = 79644,
            /// <summary>
            /// The actual amount of work on the task, in units of time.
            /// </summary>
            Actualwork = 79645,
            /// <summary>
            /// The total amount of work for the task, in units of time.
            /// </summary>
            TotalWork = 79646,
            /// <summary>
            /// The e-mail address of the owner of the task.
            /// </summary>
            Owner = 79647,
            Billing = 79648,
            Mileage = 79649,
            /// <summary>
            /// Indicates whether a sender would like to receive a report confirming the successful delivery of a message.
            /// </summary>
            ProofOfDeliveryRequested = 79650,
            /// <summary>
            /// Indicates whether a sender would like to receive a report confirming the successful submission of a message.
            /// </summary>
            ProofOfSubmissionRequested = 79651,
            /// <summary>
            /// The Message-ID of the message that the task is response to.
            /// </summary>
            InReplyToId = 79652,
            TaskComplete = 79653,
            /// <summary>
            /// An integer indicating the duration of an appointment, in minutes.
            /// </summary>
            AppointmentDuration = 79654,
            /// <summary>
            /// The frequency with which the event recurs. If the event does not recur, this value is "none". (One of the following constants defined in the CDO library: cdoNone, cdoDaily, cdoWeekly, cdoMonthly, cdoYearly.)
            /// </summary>
            RecurrenceType = 79655,
            /// <summary>
            /// Indicates when the recurring event ends.
            /// </summary>
            RecurrenceRange = 79656,
            /// <summary>
            /// The contact who organized the event or task.
            /// </summary>
            Organizer = 79657,
            CalendarException = 79658,
            /// <summary>
            /// Indicates whether the recipient wants a reply.
            /// </summary>
            Rsvp = 79659,
            /// <summary>
            /// Text describing the job title of the recipient of the vCard. For example, "Administrative Assistant".
            /// </summary>
            Role = 79660,
            /// <summary>
            /// The recipient of this appointment or task.
            /// </summary>
            Attendee = 79661,
            /// <summary>
            /// A set of properties that together describe the location of the recipient.
            /// </summary>
            Address = 79662,
            Pobox = 79663,
            Extaddress = 79664,
            Street = 79665,
            City = 79666,
            Region = 79667,
            Country = 79668,
            Type = 79669,
            /// <summary>
            /// The vCard name.
            /// </summary>
            Name = 79670,
            Logo = 79671,
            Photo = 79672,
            Alarm = 79673,
            Description = 79674,
            UnsendableRecipientsBin = 79675,
            Dtstamp = 79676,
            CalUserType = 79677,
            GrpMember = 79678,
            Delegatee = 79679,
            Delegator = 79680,
            DirEntryRef = 79681,
            CompanyName = 79682,
            CompanyUnit = 79683,
            FormatType = 79684,
            DistlistOneOffMembers = 79685,
            DistlistMembers = 79686,
            AttachmentFileId = 79687,
            Unknown = 79688
        }

        /// <summary>
        /// The kinds of message entities the headers apply to.
        /// </summary>
        [Flags]
        public enum MailTypeValue
        {
            EMail = 1,
            Journal = 2,
            Contact = 4,
            Note = 8,
            Appointment = 16,
            Task = 32,
            Post = 64,
            DistributionList = 128,
            /// <summary>
            /// All is the eight single type bits ORed together, 1 through 128.
            /// </summary>
            All = 255
        }

        /// <summary>
        /// The output format of the message baseline.
        /// </summary>
        public enum BaselineValue
        {
            /// <summary>
            /// All of the standard and custom headers are output ignoring the exclusion lists.
            /// </summary>
            All = 0,
            /// <summary>
            /// No custom headers are defined, but the One LINK export format does provide some standard header formatting. Per MSG use the statndard header
            /// </summary>
            Standard,
            /// <summary>
            /// No Per-MSG headers used, that is the baseline is all exclusions.  Then custom headers are taken from standard and custom defintions.
            /// </summary>
            None
        }

        /// <summary>
        /// The currently selected baseline.  Defaults to standard.
        /// </summary>
        public MailHeaders.BaselineValue Baseline { get; set; } = BaselineValue.Standard;
        /// <summary>
        /// The visible list of header keys for standard values.
        /// </summary>
        public Dictionary<MailTypeValue, List<MailHeaderValue>> VisibleStandardHeadersList => m_visibleStandardHeadersList;
        /// <summary>
        /// In standard mode we have an exclusion list for the standard keys.
        /// </summary>
        public Dictionary<MailTypeValue, List<MailHeaderValue>> HiddenStandardHeadersList => m_hiddenStandardHeadersList;
        /// <summary>
        /// The visible list of header keys for custom values.
        /// The Dictionary key is the current key and should have a value that is in the MAIL standard.
        /// The underlying List should be to be replaced with the new string instead of the MAIL standard.
        /// </summary>
        public Dictionary<MailTypeValue, Dictionary<string, string>> VisibleCustomHeadersList => m_visibleCustomHeadersList;
        /// <summary>
        /// In custom mode we have an exclusion list for the custom keys.
        /// The Dictionary key is the current key and should have a value that is in the MAIL standard.
        /// The List is a List of strings to exclude from the export.
        /// </summary>
        public Dictionary<MailTypeValue, List<string>> HiddenCustomHeadersList => m_hiddenCustomHeadersList;


        /// <summary>
        /// Construct the MailHeaders for the standard headers ignoring the exclusion list.
        /// </summary>
        public MailHeaders()
        {
            Baseline = BaselineValue.Standard;
            // Only the two standard tables are reset here; the custom tables are already null from
            // their field initializers.
            m_visibleStandardHeadersList = m_hiddenStandardHeadersList = null;
        }

        /// <summary>
        /// The user selected baseline.
        /// </summary>
        /// <param name="baseline"></param>
        public MailHeaders(BaselineValue baseline)
        {
            Baseline = baseline;
            m_visibleStandardHeadersList = m_hiddenStandardHeadersList = null;
        }
        /// <summary>
        /// Make a deep copy constructor.
        /// </summary>
        /// <param name="orig">Source object to deep copy.</param>
        internal MailHeaders(MailHeaders orig)
        {
            // Every list and inner dictionary is rebuilt, so changes to the copy never reach the
            // original; header names and values are strings or enum values, so sharing them is
            // harmless.
            Baseline = orig.Baseline;
            if (orig.m_hiddenStandardHeadersList != null)
            {
                m_hiddenStandardHeadersList = new Dictionary<MailTypeValue, List<MailHeaderValue>>();
                foreach (MailTypeValue k in orig.m_hiddenStandardHeadersList.Keys)
                {
                    List<MailHeaderValue> l = new List<MailHeaderValue>();
                    foreach ( MailHeaderValue v in orig.m_hiddenStandardHeadersList[k])
                    {
                        l.Add(v);
                    }
                    m_hiddenStandardHeadersList.Add(k, l);
                }
            }
            if (orig.m_visibleStandardHeadersList != null)
            {
                m_visibleStandardHeadersList = new Dictionary<MailTypeValue, List<MailHeaderValue>>();
                foreach (MailTypeValue k in orig.m_visibleStandardHeadersList.Keys)
                {
                    List<MailHeaderValue> l = new List<MailHeaderValue>();
                    foreach (MailHeaderValue v in orig.m_visibleStandardHeadersList[k])
                    {
                        l.Add(v);
                    }
                    m_visibleStandardHeadersList.Add(k, l);
                }
            }
            if(orig.m_visibleCustomHeadersList != null)
            {
                m_visibleCustomHeadersList = new Dictionary<MailTypeValue, Dictionary<string, string>>();
                foreach(MailTypeValue k in orig.m_visibleCustomHeadersList.Keys)
                {
                    // The dictionary copy constructor keeps the original's key comparer along with
                    // its entries.
                    Dictionary<string, string> l = new Dictionary<string, string>(orig.m_visibleCustomHeadersList[k]);
                    m_visibleCustomHeadersList.Add(k, l);
                }
            }
            if (orig.m_hiddenCustomHeadersList != null)
            {
                m_hiddenCustomHeadersList = new Dictionary<MailTypeValue, List<string>>();
                foreach (MailTypeValue k in orig.m_hiddenCustomHeadersList.Keys)
                {
                    List<string> l = new List<string>();
                    foreach (string v in orig.m_hiddenCustomHeadersList[k])
                    {
                        l.Add(v);
                    }
                    m_hiddenCustomHeadersList.Add(k, l);
                }
            }
        }

        /// <summary>
        /// Add the selected header to the list for inclusion in the exported .msg output if the Baseline is None.
        /// When the Baseline is standard this should add to the template of header values in the .msg export. If
        /// the baseline is none then this creates a list of values only from this method. If the bailine is set
        /// to All then this has no effect, since all header values will be included in the output.
        /// </summary>
        /// <param name="mtype">The entity type for the message.</param>
        /// <param name="mhdr">The header value to include in the output.  Please see the MAIL standards for a complete list of the valid values.</param>
        /// <returns></returns>
        public MailHeaders IncludeHeader(MailTypeValue mtype, MailHeaderValue mhdr)
        {
            // Every Include and Exclude method returns this, so calls can be chained.
            if(m_visibleStandardHeadersList == null)
            {
                m_visibleStandardHeadersList = new Dictionary<MailTypeValue, List<MailHeaderValue>>();
            }
            List<MailHeaderValue> vs = null;
            if(m_visibleStandardHeadersList.ContainsKey(mtype))
            {
                vs = m_visibleStandardHeadersList[mtype];
            } else {
                vs = new List<MailHeaderValue>();
                m_visibleStandardHeadersList.Add(mtype, vs);
            }
            // Repeated calls with the same header add duplicates; nothing removes or checks
            // entries.
            vs.Add(mhdr);
            return this;
        }

        /// <summary>
        /// Add a header that is to be excluded from the .msg header export.  These headers only apply in standard mode, 
        /// that is the output will always be all standard headers except for those that appear in the exclusion list.
        /// </summary>
        /// <param name="mtype">The type of entity for the .msg output.</param>
        /// <param name="mhdr">The field that is the exclusion to exclude from the .msg header export.</param>
        /// <returns></returns>
        public MailHeaders ExcludeHeader(MailTypeValue mtype, MailHeaderValue mhdr)
        {
            if (m_hiddenStandardHeadersList == null)
            {
                m_hiddenStandardHeadersList = new Dictionary<MailTypeValue, List<MailHeaderValue>>();
            }
            List<MailHeaderValue> hs = null;
            if (m_hiddenStandardHeadersList.ContainsKey(mtype))
            {
                hs = m_hiddenStandardHeadersList[mtype];
            }
            else
            {
                hs = new List<MailHeaderValue>();
                m_hiddenStandardHeadersList.Add(mtype, hs);
            }
            // As with includes, the same header may be added more than once.
            hs.Add(mhdr);
            return this;
        }
        /// <summary>
        /// This exports a replacement header.  The case sensativity is sensitive to the custom value, while the inclusion of the header value
        /// for baselines is not case sensitive.
        /// </summary>
        /// <param name="mtype">The entity type for the replacement header.</param>
        /// <param name="Original">The original case sensitive standard for the header.</param>
        /// <param name="Replacement">The replacement will be case sensitive.</param>
        /// <returns></returns>
        public MailHeaders IncludeHeader(MailTypeValue mtype, string Original, string Replacement)
        {
            if (m_visibleCustomHeadersList == null)
            {
                m_visibleCustomHeadersList = new Dictionary<MailTypeValue, Dictionary<string, string>>();
            }
            Dictionary<string, string> hidden_key = null;
            if (m_visibleCustomHeadersList.ContainsKey(mtype))
            {
                hidden_key = m_visibleCustomHeadersList[mtype];
            }
            else
            {
                hidden_key = new Dictionary<string, string>();
                m_visibleCustomHeadersList.Add(mtype, hidden_key);
            }
            // Remove followed by Add makes a later call for the same original name replace the
            // earlier one instead of throwing on a duplicate key. The default comparer is ordinal,
            // so names differing only in case are kept as separate entries.
            if (hidden_key.ContainsKey(Original))
            {
                hidden_key.Remove(Original);
            }
            hidden_key.Add(Original, Replacement);
            return this;
        }
        /// <summary>
        /// This exclude an entity value from a baseline in an export.  It is not case sensitive for the inclusion of the .msg export.
        /// </summary>
        /// <param name="mtype">The entity type to be excluded from the output.</param>
        /// <param name="Exclusion">The excluded feature to exclude from the output.</param>
        /// <returns></returns>
        public MailHeaders ExcludeHeader(MailTypeValue mtype, string Exclusion)
        {
            if (m_hiddenCustomHeadersList == null)
            {
                m_hiddenCustomHeadersList = new Dictionary<MailTypeValue, List<string>>();
            }
            List<string> excluded_values = null;
            if (m_hiddenCustomHeadersList.ContainsKey(mtype))
            {
                excluded_values = m_hiddenCustomHeadersList[mtype];
            }
            else
            {
                excluded_values = new List<string>();
                m_hiddenCustomHeadersList.Add(mtype, excluded_values);
            }
            excluded_values.Add(Exclusion);
            return this;
        }
        /// <summary>
        /// In general users will likely want to use the interface defined in this class.
        /// This is accessible for those cases where replacing the entire value is the desired case.
        /// </summary>
        /// <param name="headers">See the class description for details.</param>
        public void SetHeader(Dictionary<MailTypeValue, Dictionary<string, string>> headers)
        {
            // Replaces the table by reference, not by copy, so later changes the caller makes to
            // the dictionary passed in show up here, and a null argument clears it.
            m_visibleCustomHeadersList = headers;
        }
        /// <summary>
        /// In general users will likely want to use the interface defined in this class.
        /// This is accessible for those cases where replacing the entire value is the desired case.
        /// </summary>
        /// <param name="headers">See the class description for details.</param>
        public void SetHeader(Dictionary<MailTypeValue, List<string>> headers)
        {
            // Likewise keeps the caller's dictionary by reference; passing null clears the custom
            // exclusions.
            m_hiddenCustomHeadersList = headers;
        }
    }
}
