// Part of the stand-in for Independentsoft.Msg (paid, not served): Message's typed properties, each
// read from and written to its MAPI property (tagged, or named in Outlook's property sets), as the
// .msg reader (MsgFormat.cs) found them. An absent string is null, an absent time
// DateTime.MinValue, an absent number 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Independentsoft.Msg
{
    public partial class Message
    {
        internal PropertyBag Properties { get; } = new PropertyBag();

        public RecipientList Recipients { get; } = new RecipientList();

        public AttachmentList Attachments { get; } = new AttachmentList();
        public string MessageClass { get => Properties.GetString(0x001A); set => Properties.SetString(0x001A, value); }
        public string SubjectPrefix { get => Properties.GetString(0x003D); set => Properties.SetString(0x003D, value); }
        public string ConversationTopic { get => Properties.GetString(0x0070); set => Properties.SetString(0x0070, value); }
        public string InternetMessageId { get => Properties.GetString(0x1035); set => Properties.SetString(0x1035, value); }
        public string InReplyTo { get => Properties.GetString(0x1042); set => Properties.SetString(0x1042, value); }
        public string TransportMessageHeaders { get => Properties.GetString(0x007D); set => Properties.SetString(0x007D, value); }
        public string SenderName { get => Properties.GetString(0x0C1A); set => Properties.SetString(0x0C1A, value); }
        public string SenderEmailAddress { get => Properties.GetString(0x0C1F); set => Properties.SetString(0x0C1F, value); }
        public string SenderAddressType { get => Properties.GetString(0x0C1E); set => Properties.SetString(0x0C1E, value); }
        public string SentRepresentingName { get => Properties.GetString(0x0042); set => Properties.SetString(0x0042, value); }
        public string SentRepresentingEmailAddress { get => Properties.GetString(0x0065); set => Properties.SetString(0x0065, value); }
        public string SentRepresentingAddressType { get => Properties.GetString(0x0064); set => Properties.SetString(0x0064, value); }
        public string Body { get => Properties.GetString(0x1000); set => Properties.SetString(0x1000, value); }
        public string DisplayName { get => Properties.GetString(0x3001); set => Properties.SetString(0x3001, value); }
        public string LastModifierName { get => Properties.GetString(0x3FFA); set => Properties.SetString(0x3FFA, value); }
        public string BusinessPhone { get => Properties.GetString(0x3A08); set => Properties.SetString(0x3A08, value); }
        public string BusinessPhone2 { get => Properties.GetString(0x3A1B); set => Properties.SetString(0x3A1B, value); }
        public string BusinessFax { get => Properties.GetString(0x3A24); set => Properties.SetString(0x3A24, value); }
        public string HomePhone { get => Properties.GetString(0x3A09); set => Properties.SetString(0x3A09, value); }
        public string HomePhone2 { get => Properties.GetString(0x3A2F); set => Properties.SetString(0x3A2F, value); }
        public string HomeFax { get => Properties.GetString(0x3A25); set => Properties.SetString(0x3A25, value); }
        public string CellularPhone { get => Properties.GetString(0x3A1C); set => Properties.SetString(0x3A1C, value); }
        public string CompanyMainPhone { get => Properties.GetString(0x3A57); set => Properties.SetString(0x3A57, value); }
        public string AssistentName { get => Properties.GetString(0x3A30); set => Properties.SetString(0x3A30, value); }
        public string AssistentPhone { get => Properties.GetString(0x3A2E); set => Properties.SetString(0x3A2E, value); }
        public string CompanyName { get => Properties.GetString(0x3A16); set => Properties.SetString(0x3A16, value); }
        public string DepartmentName { get => Properties.GetString(0x3A18); set => Properties.SetString(0x3A18, value); }
        public string DisplayNamePrefix { get => Properties.GetString(0x3A45); set => Properties.SetString(0x3A45, value); }
        public string Title { get => Properties.GetString(0x3A17); set => Properties.SetString(0x3A17, value); }
        public string OfficeLocation { get => Properties.GetString(0x3A19); set => Properties.SetString(0x3A19, value); }
        public string ManagerName { get => Properties.GetString(0x3A4E); set => Properties.SetString(0x3A4E, value); }
        public string SpouseName { get => Properties.GetString(0x3A48); set => Properties.SetString(0x3A48, value); }
        public string PersonalHomePage { get => Properties.GetString(0x3A50); set => Properties.SetString(0x3A50, value); }
        public string BusinessHomePage { get => Properties.GetString(0x3A51); set => Properties.SetString(0x3A51, value); }
        public string GovernmentId { get => Properties.GetString(0x3A07); set => Properties.SetString(0x3A07, value); }
        public string CustomerId { get => Properties.GetString(0x3A4A); set => Properties.SetString(0x3A4A, value); }
        public DateTime ClientSubmitTime { get => Properties.GetTime(0x0039); set => Properties.SetTime(0x0039, value); }
        public DateTime MessageDeliveryTime { get => Properties.GetTime(0x0E06); set => Properties.SetTime(0x0E06, value); }
        public DateTime CreationTime { get => Properties.GetTime(0x3007); set => Properties.SetTime(0x3007, value); }
        public DateTime LastModificationTime { get => Properties.GetTime(0x3008); set => Properties.SetTime(0x3008, value); }
        public DateTime Birthday { get => Properties.GetTime(0x3A42); set => Properties.SetTime(0x3A42, value); }
        public DateTime WeddingAnniversary { get => Properties.GetTime(0x3A41); set => Properties.SetTime(0x3A41, value); }
        public DateTime FlagDueBy { get => Properties.GetTime(0x0030); set => Properties.SetTime(0x0030, value); }
        public DateTime LastVerbExecutionTime { get => Properties.GetTime(0x1082); set => Properties.SetTime(0x1082, value); }
        public bool ReadReceiptRequested { get => Properties.GetBool(0x0029); set => Properties.SetBool(0x0029, value); }
        public bool DeliveryReportRequested { get => Properties.GetBool(0x0023); set => Properties.SetBool(0x0023, value); }

        public string Email1DisplayAs { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x8080)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x8080), value); }
        public string Email1Address { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x8083)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x8083), value); }
        public string Email2DisplayAs { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x8090)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x8090), value); }
        public string Email2Address { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x8093)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x8093), value); }
        public string Email3DisplayAs { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x80A0)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x80A0), value); }
        public string Email3Address { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x80A3)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x80A3), value); }
        public string InstantMessengerAddress { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x8062)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x8062), value); }
        public string HomeAddress { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x801A)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x801A), value); }
        public string BusinessAddress { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x801B)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x801B), value); }
        public string OtherAddress { get => Properties.GetString(new NamedKey(PropertySets.Address, 0x801C)); set => Properties.SetString(new NamedKey(PropertySets.Address, 0x801C), value); }
        public string Location { get => Properties.GetString(new NamedKey(PropertySets.Appointment, 0x8208)); set => Properties.SetString(new NamedKey(PropertySets.Appointment, 0x8208), value); }
        public string RecurrencePatternDescription { get => Properties.GetString(new NamedKey(PropertySets.Appointment, 0x8232)); set => Properties.SetString(new NamedKey(PropertySets.Appointment, 0x8232), value); }
        public DateTime AppointmentStartTime { get => Properties.GetTime(new NamedKey(PropertySets.Appointment, 0x820D)); set => Properties.SetTime(new NamedKey(PropertySets.Appointment, 0x820D), value); }
        public DateTime AppointmentEndTime { get => Properties.GetTime(new NamedKey(PropertySets.Appointment, 0x820E)); set => Properties.SetTime(new NamedKey(PropertySets.Appointment, 0x820E), value); }
        public bool IsAllDayEvent { get => Properties.GetBool(new NamedKey(PropertySets.Appointment, 0x8215)); set => Properties.SetBool(new NamedKey(PropertySets.Appointment, 0x8215), value); }
        public bool IsRecurring { get => Properties.GetBool(new NamedKey(PropertySets.Appointment, 0x8223)); set => Properties.SetBool(new NamedKey(PropertySets.Appointment, 0x8223), value); }
        public DateTime CommonStartTime { get => Properties.GetTime(new NamedKey(PropertySets.Common, 0x8516)); set => Properties.SetTime(new NamedKey(PropertySets.Common, 0x8516), value); }
        public DateTime CommonEndTime { get => Properties.GetTime(new NamedKey(PropertySets.Common, 0x8517)); set => Properties.SetTime(new NamedKey(PropertySets.Common, 0x8517), value); }
        public bool IsPrivate { get => Properties.GetBool(new NamedKey(PropertySets.Common, 0x8506)); set => Properties.SetBool(new NamedKey(PropertySets.Common, 0x8506), value); }
        public string Owner { get => Properties.GetString(new NamedKey(PropertySets.Task, 0x811F)); set => Properties.SetString(new NamedKey(PropertySets.Task, 0x811F), value); }
        public string Delegator { get => Properties.GetString(new NamedKey(PropertySets.Task, 0x8121)); set => Properties.SetString(new NamedKey(PropertySets.Task, 0x8121), value); }
        public DateTime TaskStartDate { get => Properties.GetTime(new NamedKey(PropertySets.Task, 0x8104)); set => Properties.SetTime(new NamedKey(PropertySets.Task, 0x8104), value); }
        public DateTime TaskDueDate { get => Properties.GetTime(new NamedKey(PropertySets.Task, 0x8105)); set => Properties.SetTime(new NamedKey(PropertySets.Task, 0x8105), value); }
        public bool IsComplete { get => Properties.GetBool(new NamedKey(PropertySets.Task, 0x811C)); set => Properties.SetBool(new NamedKey(PropertySets.Task, 0x811C), value); }
        public bool IsTeamTask { get => Properties.GetBool(new NamedKey(PropertySets.Task, 0x8103)); set => Properties.SetBool(new NamedKey(PropertySets.Task, 0x8103), value); }
        public string JournalType { get => Properties.GetString(new NamedKey(PropertySets.Log, 0x8700)); set => Properties.SetString(new NamedKey(PropertySets.Log, 0x8700), value); }
        public string JournalTypeDescription { get => Properties.GetString(new NamedKey(PropertySets.Log, 0x8712)); set => Properties.SetString(new NamedKey(PropertySets.Log, 0x8712), value); }
        public DateTime JournalStartTime { get => Properties.GetTime(new NamedKey(PropertySets.Log, 0x8706)); set => Properties.SetTime(new NamedKey(PropertySets.Log, 0x8706), value); }
        public DateTime JournalEndTime { get => Properties.GetTime(new NamedKey(PropertySets.Log, 0x8708)); set => Properties.SetTime(new NamedKey(PropertySets.Log, 0x8708), value); }

        public Importance Importance { get => (Importance)Properties.GetInt(0x0017); set => Properties.SetInt(0x0017, (int)value); }

        public Sensitivity Sensitivity { get => (Sensitivity)Properties.GetInt(0x0036); set => Properties.SetInt(0x0036, (int)value); }

        public FlagStatus FlagStatus { get => (FlagStatus)Properties.GetInt(0x1090); set => Properties.SetInt(0x1090, (int)value); }

        public LastVerbExecuted LastVerbExecuted { get => (LastVerbExecuted)Properties.GetInt(0x1081); set => Properties.SetInt(0x1081, (int)value); }

        public long IconIndex { get => Properties.GetInt(0x1080); set => Properties.SetInt(0x1080, (int)value); }

        /// <summary>The message size in bytes as the store recorded it (PR_MESSAGE_SIZE).</summary>
        public long Size { get => Properties.GetInt(0x0E08); set => Properties.SetInt(0x0E08, (int)value); }

        /// <summary>PR_MESSAGE_CODEPAGE, else PR_INTERNET_CPID.</summary>
        public long MessageCodePage
        {
            get => Properties.GetInt(0x3FFD) != 0 ? Properties.GetInt(0x3FFD) : Properties.GetInt(0x3FDE);
            set => Properties.SetInt(0x3FFD, (int)value);
        }

        public byte[] EntryId { get => Properties.GetBinary(0x0FFF); set => Properties.SetBinary(0x0FFF, value); }

        public byte[] ConversationIndex { get => Properties.GetBinary(0x0071); set => Properties.SetBinary(0x0071, value); }

        /// <summary>The HTML body as stored (PR_HTML), in the message's code page.</summary>
        public byte[] BodyHtml
        {
            get => Properties.Get(0x1013) is string s ? BodyEncoding.GetBytes(s) : Properties.GetBinary(0x1013);
            set => Properties.SetBinary(0x1013, value);
        }

        public string BodyHtmlText
        {
            get => BodyHtml == null ? null : BodyEncoding.GetString(BodyHtml).TrimEnd((char)0);
            set => BodyHtml = value == null ? null : BodyEncoding.GetBytes(value);
        }

        /// <summary>The RTF body, decompressed from PR_RTF_COMPRESSED.</summary>
        public byte[] BodyRtf
        {
            get => CompressedRtf.Decompress(Properties.GetBinary(0x1009));
            set => Properties.SetBinary(0x1009, value == null ? null : CompressedRtf.Wrap(value));
        }

        /// <summary>Categories (the Keywords named property).</summary>
        public IList<string> Categories
        {
            get => Properties.GetStrings(new NamedKey(PropertySets.PublicStrings, "Keywords"));
            set => Properties.SetStrings(new NamedKey(PropertySets.PublicStrings, "Keywords"), value);
        }

        public IList<string> Keywords
        {
            get => Categories;
            set => Categories = value;
        }

        public IList<string> Companies
        {
            get => Properties.GetStrings(new NamedKey(PropertySets.Common, 0x8539));
            set => Properties.SetStrings(new NamedKey(PropertySets.Common, 0x8539), value);
        }

        public long Label { get => Properties.GetInt(new NamedKey(PropertySets.Appointment, 0x8214)); set => Properties.SetInt(new NamedKey(PropertySets.Appointment, 0x8214), (int)value); }

        public MeetingStatus MeetingStatus
        {
            get => (MeetingStatus)Properties.GetInt(new NamedKey(PropertySets.Appointment, 0x8217));
            set => Properties.SetInt(new NamedKey(PropertySets.Appointment, 0x8217), (int)value);
        }

        public RecurrenceType RecurrenceType
        {
            get => (RecurrenceType)Properties.GetInt(new NamedKey(PropertySets.Appointment, 0x8231));
            set => Properties.SetInt(new NamedKey(PropertySets.Appointment, 0x8231), (int)value);
        }

        public TaskStatus TaskStatus
        {
            get => (TaskStatus)Properties.GetInt(new NamedKey(PropertySets.Task, 0x8101));
            set => Properties.SetInt(new NamedKey(PropertySets.Task, 0x8101), (int)value);
        }

        public double PercentComplete { get => Properties.GetDouble(new NamedKey(PropertySets.Task, 0x8102)); set => Properties.SetDouble(new NamedKey(PropertySets.Task, 0x8102), value); }

        public long ActualWork { get => Properties.GetInt(new NamedKey(PropertySets.Task, 0x8110)); set => Properties.SetInt(new NamedKey(PropertySets.Task, 0x8110), (int)value); }

        public long TotalWork { get => Properties.GetInt(new NamedKey(PropertySets.Task, 0x8111)); set => Properties.SetInt(new NamedKey(PropertySets.Task, 0x8111), (int)value); }

        public TaskOwnership TaskOwnership
        {
            get => (TaskOwnership)Properties.GetInt(new NamedKey(PropertySets.Task, 0x8129));
            set => Properties.SetInt(new NamedKey(PropertySets.Task, 0x8129), (int)value);
        }

        public TaskDelegationState TaskDelegationState
        {
            get => (TaskDelegationState)Properties.GetInt(new NamedKey(PropertySets.Task, 0x812A));
            set => Properties.SetInt(new NamedKey(PropertySets.Task, 0x812A), (int)value);
        }

        /// <summary>The flags set in PR_STORE_SUPPORT_MASK, one item per flag.</summary>
        public IList<StoreSupportMask> StoreSupportMasks
        {
            get
            {
                int mask = Properties.GetInt(0x340D);
                return Enum.GetValues(typeof(StoreSupportMask)).Cast<StoreSupportMask>().Where(f => (mask & (int)f) != 0).ToList();
            }
        }

        private Encoding BodyEncoding
        {
            get
            {
                int codePage = Properties.GetInt(0x3FDE) != 0 ? Properties.GetInt(0x3FDE) : Properties.GetInt(0x3FFD);
                try { return codePage > 0 ? Encoding.GetEncoding(codePage) : Encoding.UTF8; }
                catch (ArgumentException) { return Encoding.UTF8; }
                catch (NotSupportedException) { return Encoding.UTF8; }
            }
        }
    }
}
