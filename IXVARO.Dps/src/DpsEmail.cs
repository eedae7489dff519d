/*
 * Holds the metadata of one mail item found while processing a mail store, as a DpsDocument that
 * can own child documents. Its constructor fills the address lists, most strings, the
 * type-specific data objects and the distribution list with empty values, so readers rarely meet
 * null. MessageClassMapping and MessageSecurity derive values from MessageClass and cache them.
 * GetImportance and GetSensitivity turn the numeric codes into display text. NewFileAttachment and
 * NewEmbeddedMessageAttachment create child items that take this item as parent and copy its
 * MailStoreCat.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using IXVARO.Dps.Mail.Meta;
using IXVARO.Dps.Mail.Outlook;

namespace IXVARO.Dps
{
    public class DpsEmail : DpsDocument
    {
        /// <summary>
        /// Chains to the internal constructor with a null parent, giving an item with no parent.
        /// </summary>
        public DpsEmail() : this(null) { }

        /// <summary>
        /// Passes the parent to DpsDocument, then fills the reference properties. FromDomain,
        /// SubjectPrefix, LastVerbExecuted, ReportText, FlagStatus and ContentHash are not set
        /// here, so they start as null.
        /// </summary>
        internal DpsEmail(DpsDocument parent) : base(parent)
        {
            From = new FromAddressEntry();
            To = new AddressEntryList();
            Cc = new AddressEntryList();
            Bcc = new AddressEntryList();

            // MessageClass starts empty, so until it is set MessageClassMapping yields Unknown and
            // MessageSecurity yields None.
            MessageHeaders = string.Empty;
            DisplayAttachments = string.Empty;
            EntryId = string.Empty;
            MessageClass = string.Empty;
            InReplyToId = string.Empty;
            IntMsgId = string.Empty;
            ConversationIndex = string.Empty;
            ConversationTopic = string.Empty;

            AccountData = new Account();
            AppointmentData = new Appointment();
            ContactData = new Contact();
            GroupData = new Group();
            JournalData = new Journal();
            // The global:: qualified name pins this Rule type to IXVARO.Dps.Mail.Meta, whatever
            // other Rule names are in scope.
            RuleData = new global::IXVARO.Dps.Mail.Meta.Rule();
            TaskData = new Task();

            DistributionList = new List<DistributionListMember>();
        }

        /// <summary>
        /// Lazy caches for the two derived properties, where null means the value has not been
        /// computed yet. Once filled they are kept, so a later change to MessageClass does not
        /// change a value that has already been cached.
        /// </summary>
        Nullable<MessageClassMappings> _messageClassMapping;
        Nullable<MessageSecurityTypes> _messageSecurity;

        /// <summary>
        /// The headers collection for this message and its children.
        /// </summary>
        [XmlIgnore]
        public string MessageHeaders { get; set; }
        
        public DateTime Sent { get; set; }
        
        public DateTime Received { get; set; }
        
        public string FromDomain { get; set; }
        
        public FromAddressEntry From { get; set; }
        
        public AddressEntryList To { get; set; }
        
        public AddressEntryList Cc { get; set; }

        public AddressEntryList Bcc { get; set; }

        public string DisplayAttachments { get; set; }
        
        public string EntryId { get; set; }
        
        public string MessageClass { get; set; }

        public long MessageCodePage { get; set; }

        /// <summary>
        /// Computed from MessageClass by GetMessageClassMapping on the first read and stored in
        /// _messageClassMapping. Reading it before MessageClass is set therefore caches Unknown.
        /// </summary>
        public MessageClassMappings MessageClassMapping
        {
            get
            {
                if (_messageClassMapping.HasValue)
                    return _messageClassMapping.Value;
                else
                {
                    _messageClassMapping = GetMessageClassMapping(this.MessageClass);
                    return _messageClassMapping.Value;
                }
            }
        }

        /// <summary>
        /// Maps a message class string to a category. It runs case-insensitive prefix tests in a
        /// fixed order and returns the first match. Null, empty or whitespace input gives Unknown,
        /// as does any string that no test matches. Example: "ipm.schedule.meeting.resp.pos" is
        /// uppercased, passes the IPM.SCHEDULE.MEETING.RESP test and yields MeetingResponse, while
        /// "IPM.Note.SMIME" reaches the Note test.
        /// </summary>
        public static MessageClassMappings GetMessageClassMapping(string messageClass)
        {
            if (string.IsNullOrWhiteSpace(messageClass))
                return MessageClassMappings.Unknown;

            // ToUpperInvariant is used, so the result of the prefix tests does not depend on
            // the thread culture.
            string messageClassUpper = messageClass.ToUpperInvariant();

            if (messageClassUpper.StartsWith("IPM.APPOINTMENT") || messageClassUpper.StartsWith("APPOINTMENT") || messageClassUpper.StartsWith("NOTICE"))
                return MessageClassMappings.Appointment;

            // Must stay before the IPM.SCHEDULE.MEETING test below. That string is a prefix of
            // this one, so with the order swapped every response would come back as
            // MeetingRequest.
            if (messageClassUpper.StartsWith("IPM.SCHEDULE.MEETING.RESP"))
                return MessageClassMappings.MeetingResponse;

            if (messageClassUpper.StartsWith("IPM.SCHEDULE.MEETING") || messageClassUpper.StartsWith("MEETING"))
                return MessageClassMappings.MeetingRequest;

            // Uses exact equality, not a prefix test, so any added suffix makes this check fail;
            // such a string then matches no later test and ends as Unknown.
            if (messageClassUpper == "IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}")
                return MessageClassMappings.AppointmentException;

            if (messageClassUpper.StartsWith("IPM.CONTACT") || messageClassUpper.StartsWith("PERSON"))
                return MessageClassMappings.Contact;

            if (messageClassUpper.StartsWith("IPM.DOCUMENT"))
                return MessageClassMappings.Document;

            if (messageClassUpper.StartsWith("IPM.TASK") || messageClassUpper.StartsWith("TASK"))
                return MessageClassMappings.Task;

            if (messageClassUpper.StartsWith("IPM.ACTIVITY"))
                return MessageClassMappings.Journal;

            if (messageClassUpper.StartsWith("IPM.STICKYNOTE"))
                return MessageClassMappings.StickyNote;

            // Report classes start with REPORT. rather than IPM.NOTE, so only these three tests
            // can classify them. Any other REPORT. class falls through to Unknown.
            if (messageClassUpper.StartsWith("REPORT.IPM.NOTE.IPNRN"))
                return MessageClassMappings.ReadReceipt;

            if (messageClassUpper.StartsWith("REPORT.IPM.NOTE.DR"))
                return MessageClassMappings.DeliveryReceipt;

            if (messageClassUpper.StartsWith("REPORT.IPM.NOTE.NDR"))
                return MessageClassMappings.NonDeliveryReceipt;

            // All five prefixes give Note, including the bare MEMO, REPLY and NOTE forms.
            if (messageClassUpper.StartsWith("IPM.NOTE")
                || messageClassUpper.StartsWith("IPM.POST")
                || messageClassUpper.StartsWith("MEMO") || messageClassUpper.StartsWith("REPLY") || messageClassUpper.StartsWith("NOTE"))
                return MessageClassMappings.Note;

            if (messageClassUpper.StartsWith("IPM.DISTLIST"))
                return MessageClassMappings.DistributionList;

            if (messageClassUpper.StartsWith("GROUP"))
                return MessageClassMappings.Group;

            if (messageClassUpper.StartsWith("ACCOUNT"))
                return MessageClassMappings.Account;

            if (messageClassUpper.StartsWith("MAILRULE"))
                return MessageClassMappings.Rule;

            return MessageClassMappings.Unknown;
        }

        /// <summary>
        /// The security type for this message, based on the MessageClass
        /// </summary>
        public MessageSecurityTypes MessageSecurity
        {
            // Blank MessageClass returns None without caching anything, so the first read after
            // MessageClass is set still computes a value. From then on the cached result is
            // returned. The lookup goes to PstUtil.GetSecurityType with an empty second argument.
            get
            {
                if (string.IsNullOrWhiteSpace(this.MessageClass))
                    return MessageSecurityTypes.None;

                if (!_messageSecurity.HasValue)
                    _messageSecurity = PstUtil.GetSecurityType(this.MessageClass, string.Empty);

                return _messageSecurity.Value;
            }
        }
        
        public string InReplyToId { get; set; }
        
        public string IntMsgId { get; set; }
        
        public string ConversationIndex { get; set; }
        
        public string ConversationTopic { get; set; }
        
        public string SubjectPrefix { get; set; }
        
        public bool ReadReciept { get; set; }
        
        public bool DeliveryReceipt { get; set; }
        
        public bool UnSent { get; set; }
        
        public bool Read { get; set; }
        
        public long IconIndex { get; set; }
        
        #region Additional Properties for Pst (not from MailStore; modified)
        /// <summary>
        /// message Priority.
        /// 0: Low
        /// 1: Normal
        /// 2: High
        /// 3: None
        /// </summary>
        public int Importance { get; set; }


        /// <summary>
        /// Passes ignoreDefault true, so Normal (1) and None (3) display as empty text. Only Low
        /// and High produce visible text.
        /// </summary>
        public string ImportanceString => GetImportance(Importance, true);

        /// <summary>
        /// message Sensitivity.
        /// 0:Personal
        /// 1:Private
        /// 2:Confidential 
        /// 3: Normal
        /// </summary>
        public int Sensitivity { get; set; }

        /// <summary>
        /// Passes ignoreDefault true, so only Normal (3) is hidden; 0 to 2 give Personal, Private
        /// or Confidential.
        /// </summary>
        public string SensitivityString => GetSensitivity(Sensitivity, true);
        
        public string LastVerbExecuted { get; set; }
       
        public DateTime LastVerbExecutionTime { get; set; }

        public long Label { get; set; }

        public bool IsPrivate { get; set; }

        public DateTime ReportTime { get; set; }

        public string ReportText { get; set; }

        public DateTime FlagDueBy { get; set; }

        public int FlagIcon { get; set; }

        public string FlagStatus { get; set; }

        #endregion

        internal bool IsParentStoreAnsi { get; set; }

        public IXVARO.Dps.Mail.Meta.Account AccountData { get; set; }

        public Appointment AppointmentData { get; set; }

        public Contact ContactData { get; set; }

        public Group GroupData { get; set; }

        public Journal JournalData { get; set; }

        public IXVARO.Dps.Mail.Meta.Rule RuleData { get; set; }

        public Task TaskData { get; set; }

        public List<DistributionListMember> DistributionList { get; set; }

        public string ContentHash { get; set; }

        private List<string> _attachmentMd5Hashes;

        /// <summary>
        /// Created on the first read and never null after that. There is no setter, so callers add
        /// hashes to the returned list.
        /// </summary>
        public List<string> AttachmentMd5Hashes
        {
            get
            {
                if (_attachmentMd5Hashes == null)
                {
                    _attachmentMd5Hashes = new List<string>();
                }
                return _attachmentMd5Hashes;
            }
        }

        /// <summary>
        /// Indexed directly by the Importance code, so the order must match the codes: 0 Low, 1
        /// Normal, 2 High, 3 None.
        /// </summary>
        static readonly string[] importanceMap = { "Low", "Normal", "High", "None" };

        /// <summary>
        /// Indexed directly by the Sensitivity code: 0 Personal, 1 Private, 2 Confidential, 3
        /// Normal.
        /// </summary>
        static readonly string[] sensitivityMap = { "Personal", "Private", "Confidential", "Normal" };

        /// <summary>
        /// Gets the importance display string for given importance value.
        /// </summary>
        public static string GetImportance(int value, bool ignoreDefault)
        {
            // Example: GetImportance(1, true) returns "", GetImportance(1, false) returns
            // "Normal", and GetImportance(2, true) returns "High".
            if (ignoreDefault)
            {                
                //returns empty for Normal and None.
                if (value == 1 || value == 3) { return ""; }
            }
            
            // The range check guards the array index, so a value such as 7 or -1 returns ""
            // instead of throwing.
            if (value >= 0 && value <= 3)
            {
                return importanceMap[value];
            }
            return "";
        }

        /// <summary>
        /// Gets the sensitivity display string for given sensitivity value.
        /// </summary>
        public static string GetSensitivity(int value, bool ignoreDefault)
        {            
            // Unlike GetImportance, only 3 (Normal) is suppressed. GetSensitivity(3, false)
            // returns "Normal", and GetSensitivity(5, either flag) returns "".
            if (ignoreDefault && value == 3) { return "";}

            if (value >= 0 && value <= 3)
            {
                return sensitivityMap[value];
            }
            return "";
        }

        /// <summary>
        /// Uses the decimal text of embedOffset as the locator; for example, offset 4 gives
        /// UriLocator "4".
        /// </summary>
        public DpsDocument NewFileAttachment(int embedOffset, string fileTitle, long size, DateTime created = default(DateTime), DateTime lastMod = default(DateTime))
        {
            return NewFileAttachment(embedOffset, embedOffset.ToString(), fileTitle, size, created, lastMod);
        }

        public DpsDocument NewFileAttachment(int embedOffset, string locator, string fileTitle, long size, DateTime created = default(DateTime), DateTime lastMod = default(DateTime))
        {
            // Example: with embedOffset 4 and a blank or whitespace title, the child is named
            // "Untitled Attachment (4)".
            if (string.IsNullOrWhiteSpace(fileTitle))
                fileTitle = string.Format("Untitled Attachment ({0})", embedOffset);

            // The new document takes this item as its parent and inherits its MailStoreCat.
            var doc = new DpsDocument(this)
            {
                FileTitle = fileTitle,
                Size = size,
                EmbedOffset = embedOffset,
                UriLocator = locator,
                MailStoreCat = this.MailStoreCat
            };

            // Tries to set dates from the given values with the Email source; created and lastMod
            // default to default(DateTime) when omitted. When UpdateDates returns false, the
            // attachment copies this item's Created and LastMod and is marked as dated from its
            // parent.
            if (!doc.UpdateDates(created, lastMod, DocDateSource.Email))
            {
                doc.Created = this.Created;
                doc.LastMod = this.LastMod;
                doc.DateSource = DocDateSource.Parent;
            }

            return doc;
        }

        /// <summary>
        /// Builds the child through NewMailItem with an empty second argument. It then sets the
        /// locator to the offset text, as NewFileAttachment does, along with the size and the
        /// parent's MailStoreCat.
        /// </summary>
        public DpsEmail NewEmbeddedMessageAttachment(string fileTitle, int embedOffset, long size, string entryId)
        {
            var email = this.NewMailItem(fileTitle, string.Empty, embedOffset);
            email.UriLocator = embedOffset.ToString();
            email.Size = size;
            email.MailStoreCat = this.MailStoreCat;

            return email;
        }
    }
}
