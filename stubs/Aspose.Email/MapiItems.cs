// Part of the stand-in for Aspose.Email.Mapi (paid, not served), for the members the document
// processing engine (063) calls: loading an Outlook .msg into a MapiMessage (its tagged properties,
// named properties, recipients and attachments, read from the compound file by the served OpenMcdf
// package), the message's typed properties, conversion to and from a MailMessage (through MimeKit),
// and the typed views of calendar, task and journal items (ToMapiMessageItem) over the message's
// properties. Property ids are those of MS-OXPROPS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Calendar;
using MimeKit;
using OpenMcdf;

namespace Aspose.Email.Mapi
{
    public static partial class MapiPropertyTag
    {
        public const long PR_ATTACH_CONTENT_ID_A = 0x3712001E;
        public const long PR_ATTACH_CONTENT_ID_W = 0x3712001F;
        public const long PR_ATTACH_DATA_OBJ = 0x3701000D;
        public const long PR_ATTACH_LONG_PATHNAME_A = 0x370D001E;
        public const long PR_ATTACH_LONG_PATHNAME_W = 0x370D001F;
        public const long PR_ATTACH_PATHNAME_A = 0x3708001E;
        public const long PR_ATTACH_PATHNAME_W = 0x3708001F;
        public const long PR_COMMENT_A = 0x3004001E;
        public const long PR_COMMENT_W = 0x3004001F;
        public const long PR_CONVERSATION_INDEX = 0x00710102;
        public const long PR_CREATION_TIME = 0x30070040;
        public const long PR_EMAIL_ADDRESS = 0x3003001F;
        public const long PR_EMAIL_ADDRESS_A = 0x3003001E;
        public const long PR_EMAIL_ADDRESS_W = 0x3003001F;
        public const long PR_FLAG_ICON = 0x10950003;
        public const long PR_FLAG_STATUS = 0x10900003;
        public const long PR_IMPORTANCE = 0x00170003;
        public const long PR_IN_REPLY_TO_ID = 0x1042001E;
        public const long PR_IN_REPLY_TO_ID_W = 0x1042001F;
        public const long PR_LAST_MODIFICATION_TIME = 0x30080040;
        public const long PR_LAST_MODIFIER_NAME_W = 0x3FFA001F;
        public const long PR_LAST_VERB_EXECUTION_TIME = 0x10820040;
        public const long PR_MESSAGE_CODEPAGE = 0x3FFD0003;
        public const long PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED = 0x0023000B;
        public const long PR_PST_PASSWORD = 0x67FF0003;
        public const long PR_READ_RECEIPT_REQUESTED = 0x0029000B;
        public const long PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F;
        public const long PR_SENDER_EMAIL_ADDRESS_A = 0x0C1F001E;
        public const long PR_SENSITIVITY = 0x00360003;
    }

    public partial class MapiProperty
    {
        public bool GetBoolean() => Data.Length > 0 && Data[0] != 0;

        /// <summary>A string property's text (8-bit ones read as Windows-1252), else the bytes in hex.</summary>
        public override string ToString()
        {
            switch (Tag & 0xFFFF)
            {
                case 0x001F: return GetString();
                case 0x001E: return Encoding.GetEncoding(1252).GetString(Data).TrimEnd('\0');
                default: return BitConverter.ToString(Data);
            }
        }
    }

    /// <summary>A named property: NameId is the property's long id in hex (e.g. "8214") or its name.</summary>
    public class MapiNamedProperty : MapiProperty
    {
        public MapiNamedProperty(long tag, string nameId, Guid propertySet, byte[] data) : base(tag, data)
        {
            NameId = nameId;
            PropertySet = propertySet;
        }

        public string NameId { get; }

        public Guid PropertySet { get; }

        /// <summary>The values of a multi-valued string property, else null.</summary>
        public List<string> MVEntries { get; internal set; }
    }

    public enum MapiRecipientType
    {
        MAPI_ORIG = 0,
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3,
        MAPI_P1 = 0x10000000,
    }

    public class MapiRecipient : MapiPropertyContainer
    {
        public string DisplayName => MapiText.Get(Properties, 0x3001);

        public string EmailAddress => MapiText.Get(Properties, 0x3003);

        public string AddressType => MapiText.Get(Properties, 0x3002);

        public MapiRecipientType RecipientType => Properties.TryGetValue(0x0C150003, out var p) ? (MapiRecipientType)p.GetInt32() : MapiRecipientType.MAPI_TO;
    }

    public class MapiRecipientCollection : List<MapiRecipient>
    {
    }

    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 0x1,
        MSGFLAG_UNMODIFIED = 0x2,
        MSGFLAG_SUBMIT = 0x4,
        MSGFLAG_UNSENT = 0x8,
        MSGFLAG_HASATTACH = 0x10,
        MSGFLAG_FROMME = 0x20,
        MSGFLAG_ASSOCIATED = 0x40,
        MSGFLAG_RESEND = 0x80,
    }

    public enum BodyContentType
    {
        PlainText = 0,
        Html = 1,
        Rtf = 2,
        HTML = Html,
    }

    public class MsgLoadOptions : LoadOptions
    {
        public bool PreserveEmbeddedMessageFormat { get; set; }

        public bool RemoveSignature { get; set; }

        public bool PreserveRtfContent { get; set; }
    }

    /// <summary>The contents of an OLE or embedded-message attachment (PR_ATTACH_DATA_OBJ).</summary>
    public class MapiAttachmentObjectData
    {
        internal MapiAttachmentObjectData(byte[] data, bool isOutlookMessage)
        {
            Data = data;
            IsOutlookMessage = isOutlookMessage;
        }

        /// <summary>The object storage written out as a compound file.</summary>
        public byte[] Data { get; }

        public bool IsOutlookMessage { get; }
    }

    public partial class MapiAttachment
    {
        public string FileName => MapiText.Get(Properties, 0x3704);

        public string DisplayName => MapiText.Get(Properties, 0x3001);

        public string Extension => MapiText.Get(Properties, 0x3703);

        public string MimeTag => MapiText.Get(Properties, 0x370E);

        public int CodePage => Properties.TryGetValue(0x3FFD0003, out var p) ? p.GetInt32() : 0;

        /// <summary>Hidden or content-id attachments shown in the body (PR_ATTACHMENT_HIDDEN or PR_ATTACH_FLAGS ATT_MHTML_REF).</summary>
        public bool IsInline => (Properties.TryGetValue(0x7FFE000B, out var hidden) && hidden.GetBoolean())
            || (Properties.TryGetValue(0x37140003, out var flags) && (flags.GetInt32() & 0x4) != 0);

        /// <summary>The attachment's record key (PR_RECORD_KEY) in hex, else its position.</summary>
        public string ItemId { get; internal set; }

        public MapiAttachmentObjectData ObjectData { get; internal set; }

        /// <summary>An embedded message (PR_ATTACH_METHOD 5), else null.</summary>
        public MapiMessage Content { get; internal set; }

        public byte[] GetPropertyBytes(long tag)
        {
            if (tag == MapiPropertyTag.PR_ATTACH_DATA_OBJ) return ObjectData?.Data;
            return Properties.TryGetValue(tag, out var p) ? p.Data : null;
        }

        public string GetPropertyString(long tag) => Properties.TryGetValue(tag, out var p) ? p.ToString() : null;

        public DateTime? GetPropertyDateTime(long tag) => Properties.GetDateTime(tag);

        /// <summary>Writes an embedded message as a .msg, an OLE object as its compound file, else the data.</summary>
        public void Save(Stream stream)
        {
            if (Content != null)
            {
                Content.Save(stream);
                return;
            }
            byte[] data = BinaryData ?? ObjectData?.Data ?? new byte[0];
            stream.Write(data, 0, data.Length);
        }

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName)) Save(file);
        }
    }

    public partial class MapiMessage
    {
        public MapiRecipientCollection Recipients { get; } = new MapiRecipientCollection();

        /// <summary>The named properties, keyed by their tag in this message (0x8000 and up).</summary>
        public MapiPropertyCollection NamedProperties { get; } = new MapiPropertyCollection();

        public string BodyHtml
        {
            get
            {
                if (Properties.TryGetValue(0x1013001F, out var s)) return s.GetString();
                return Properties.TryGetValue(0x10130102, out var p) ? CodePageEncoding.GetString(p.Data).TrimEnd('\0') : null;
            }
        }

        /// <summary>The RTF body, decompressed from PR_RTF_COMPRESSED.</summary>
        public string BodyRtf
        {
            get
            {
                if (!Properties.TryGetValue(0x10090102, out var p)) return null;
                byte[] rtf = CompressedRtf.Decompress(p.Data);
                return rtf == null ? null : Encoding.GetEncoding(1252).GetString(rtf);
            }
        }

        /// <summary>The body the message keeps as its native one: HTML, RTF or plain text.</summary>
        public BodyContentType BodyType
        {
            get
            {
                if (Properties.TryGetValue(0x10160003, out var native))
                {
                    switch (native.GetInt32())
                    {
                        case 2: return BodyContentType.Rtf;
                        case 3: return BodyContentType.Html;
                        case 1: return BodyContentType.PlainText;
                    }
                }
                if (BodyHtml != null) return BodyContentType.Html;
                if (Properties.ContainsKey(0x10090102)) return BodyContentType.Rtf;
                return BodyContentType.PlainText;
            }
        }

        public MapiMessageFlags Flags => Properties.TryGetValue(0x0E070003, out var p) ? (MapiMessageFlags)p.GetInt32() : 0;

        public string ConversationTopic => MapiText.Get(Properties, 0x0070);

        public string DisplayName => MapiText.Get(Properties, 0x3001);

        public string InternetMessageId => MapiText.Get(Properties, 0x1035);

        public string SenderName => MapiText.Get(Properties, 0x0C1A);

        public string SenderAddressType => MapiText.Get(Properties, 0x0C1E);

        public string SentRepresentingName => MapiText.Get(Properties, 0x0042);

        public string SentRepresentingEmailAddress => MapiText.Get(Properties, 0x0065);

        public string SentRepresentingAddressType => MapiText.Get(Properties, 0x0064);

        public string SubjectPrefix => MapiText.Get(Properties, 0x003D);

        public string TransportMessageHeaders => MapiText.Get(Properties, 0x007D);

        /// <summary>The transport headers, parsed.</summary>
        public Aspose.Email.Mime.HeaderCollection Headers
        {
            get
            {
                var headers = new Aspose.Email.Mime.HeaderCollection();
                string text = TransportMessageHeaders;
                if (!string.IsNullOrEmpty(text))
                {
                    try
                    {
                        foreach (var header in HeaderList.Load(new MemoryStream(Encoding.UTF8.GetBytes(text.TrimEnd() + "\r\n\r\n"))))
                            headers.Add(header.Field, header.Value);
                    }
                    catch (FormatException)
                    {
                    }
                }
                return headers;
            }
        }

        public DateTime? GetPropertyDateTime(long tag) => Properties.GetDateTime(tag);

        /// <summary>An S/MIME signed message (message class IPM.Note.SMIME.MultipartSigned, or an
        /// smime.p7s signature attachment).</summary>
        public bool IsSigned => (MessageClass ?? string.Empty).StartsWith("IPM.Note.SMIME.MultipartSigned", StringComparison.OrdinalIgnoreCase)
            || Attachments.Any(a => string.Equals(a.LongFileName ?? a.FileName, "smime.p7s", StringComparison.OrdinalIgnoreCase));

        /// <summary>An S/MIME encrypted message (message class IPM.Note.SMIME with an smime.p7m payload).</summary>
        public bool IsEncrypted => string.Equals(MessageClass, "IPM.Note.SMIME", StringComparison.OrdinalIgnoreCase);

        /// <summary>The message without its signature: a clear-signed message loses its smime.p7s
        /// attachment and becomes IPM.Note.</summary>
        public MapiMessage RemoveSignature()
        {
            var copy = Clone();
            copy.Attachments.RemoveAll(a => string.Equals(a.LongFileName ?? a.FileName, "smime.p7s", StringComparison.OrdinalIgnoreCase));
            if ((copy.MessageClass ?? string.Empty).StartsWith("IPM.Note.SMIME.MultipartSigned", StringComparison.OrdinalIgnoreCase))
                copy.MessageClass = "IPM.Note";
            return copy;
        }

        public void SetBodyContent(string content, BodyContentType contentType)
        {
            switch (contentType)
            {
                case BodyContentType.Html:
                    SetProperty(MapiProperty.FromString(0x1013001F, content));
                    Properties.Remove(0x10130102);
                    SetProperty(MapiProperty.FromInt32(0x10160003, 3));
                    break;
                case BodyContentType.Rtf:
                    SetProperty(new MapiProperty(0x10090102, CompressedRtf.Wrap(Encoding.GetEncoding(1252).GetBytes(content ?? string.Empty))));
                    SetProperty(MapiProperty.FromInt32(0x10160003, 2));
                    break;
                default:
                    Body = content;
                    SetProperty(MapiProperty.FromInt32(0x10160003, 1));
                    break;
            }
        }

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName)) Save(file);
        }

        public MapiMessage Clone()
        {
            var copy = new MapiMessage();
            foreach (var p in Properties.Values) copy.SetProperty(p);
            foreach (var p in NamedProperties) copy.NamedProperties[p.Key] = p.Value;
            copy.Recipients.AddRange(Recipients);
            copy.Attachments.AddRange(Attachments);
            return copy;
        }

        /// <summary>The typed view of the item its message class names: MapiCalendar, MapiTask,
        /// MapiJournal, else the message itself.</summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            string messageClass = MessageClass ?? string.Empty;
            if (messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase) || messageClass.StartsWith("IPM.Schedule.Meeting", StringComparison.OrdinalIgnoreCase))
                return new MapiCalendar(this);
            if (messageClass.StartsWith("IPM.Task", StringComparison.OrdinalIgnoreCase))
                return new MapiTask(this);
            if (messageClass.StartsWith("IPM.Activity", StringComparison.OrdinalIgnoreCase))
                return new MapiJournal(this);
            return this;
        }

        public static MapiMessage Load(string fileName)
        {
            using (var stream = File.OpenRead(fileName)) return Load(stream);
        }

        public static MapiMessage Load(Stream stream)
        {
            return Load(stream, new MsgLoadOptions());
        }

        /// <summary>Reads an Outlook .msg; a stream that is no compound file, or holds no message
        /// properties, throws.</summary>
        public static MapiMessage Load(Stream stream, MsgLoadOptions options)
        {
            if (stream.CanSeek && stream.Position == stream.Length) stream.Position = 0;
            // The options are never read, so their flags change nothing here, unlike Aspose, which
            // applies them while loading.
            using (var root = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                if (!root.ContainsEntry("__properties_version1.0"))
                    throw new FormatException("The compound file holds no Outlook message.");
                var names = MsgReading.ReadNameMap(root);
                return MsgReading.ReadMessage(root, 32, names);
            }
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            var result = new MapiMessage { Subject = message.Subject, Body = message.Body, MessageClass = "IPM.Note" };
            if (message.HtmlBody != null) result.SetBodyContent(message.HtmlBody, BodyContentType.Html);
            var from = message.From;
            if (from != null)
            {
                result.SenderEmailAddress = from.Address;
                result.SetProperty(MapiProperty.FromString(0x0C1A001F, from.DisplayName));
                result.SetProperty(MapiProperty.FromString(0x0C1E001F, "SMTP"));
            }
            result.ClientSubmitTime = message.Date;
            result.DeliveryTime = message.Date;
            if (message.MessageId != null) result.SetProperty(MapiProperty.FromString(0x1035001F, "<" + message.MessageId + ">"));
            var headers = new StringBuilder();
            foreach (string name in message.Headers)
                headers.Append(name).Append(": ").Append(message.Headers[name]).Append("\r\n");
            result.SetProperty(MapiProperty.FromString(0x007D001F, headers.ToString()));
            void AddRecipients(MailAddressCollection addresses, MapiRecipientType type)
            {
                foreach (var address in addresses)
                {
                    var recipient = new MapiRecipient();
                    recipient.SetProperty(MapiProperty.FromString(0x3001001F, string.IsNullOrEmpty(address.DisplayName) ? address.Address : address.DisplayName));
                    recipient.SetProperty(MapiProperty.FromString(0x3003001F, address.Address));
                    recipient.SetProperty(MapiProperty.FromString(0x3002001F, "SMTP"));
                    recipient.SetProperty(MapiProperty.FromInt32(0x0C150003, (int)type));
                    result.Recipients.Add(recipient);
                }
            }
            AddRecipients(message.To, MapiRecipientType.MAPI_TO);
            AddRecipients(message.CC, MapiRecipientType.MAPI_CC);
            AddRecipients(message.Bcc, MapiRecipientType.MAPI_BCC);
            result.DisplayTo = string.Join("; ", message.To.Select(a => string.IsNullOrEmpty(a.DisplayName) ? a.Address : a.DisplayName));
            foreach (var attachment in message.Attachments)
            {
                var data = new MemoryStream();
                attachment.ContentStream.CopyTo(data);
                result.Attachments.Add(attachment.Name ?? "attachment", data.ToArray());
                var added = result.Attachments[result.Attachments.Count - 1];
                added.SetProperty(MapiProperty.FromString(0x370E001F, attachment.ContentType?.MediaType));
                if (!string.IsNullOrEmpty(attachment.ContentId)) added.SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W, attachment.ContentId));
            }
            return result;
        }

        /// <summary>The message as MIME (through MimeKit): sender, recipients, subject, bodies and
        /// file attachments.</summary>
        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            var mime = new MimeMessage();
            if (!string.IsNullOrEmpty(SenderEmailAddress)) mime.From.Add(new MailboxAddress(SenderName ?? string.Empty, SenderEmailAddress));
            foreach (var recipient in Recipients)
            {
                var address = new MailboxAddress(recipient.DisplayName ?? string.Empty, recipient.EmailAddress ?? string.Empty);
                (recipient.RecipientType == MapiRecipientType.MAPI_CC ? mime.Cc : recipient.RecipientType == MapiRecipientType.MAPI_BCC ? mime.Bcc : mime.To).Add(address);
            }
            mime.Subject = Subject ?? string.Empty;
            if (ClientSubmitTime != DateTime.MinValue) mime.Date = ClientSubmitTime;
            var body = new BodyBuilder { TextBody = Body, HtmlBody = BodyHtml };
            foreach (var attachment in Attachments.Where(a => a.BinaryData != null))
                body.Attachments.Add(attachment.LongFileName ?? attachment.FileName ?? "attachment", attachment.BinaryData);
            mime.Body = body.ToMessageBody();
            var stream = new MemoryStream();
            mime.WriteTo(stream);
            stream.Position = 0;
            return MailMessage.Load(stream);
        }

        private Encoding CodePageEncoding
        {
            get
            {
                foreach (long tag in new long[] { 0x3FDE0003, 0x3FFD0003 })
                {
                    if (Properties.TryGetValue(tag, out var p) && p.GetInt32() > 0)
                    {
                        try { return Encoding.GetEncoding(p.GetInt32()); } catch (ArgumentException) { } catch (NotSupportedException) { }
                    }
                }
                return Encoding.UTF8;
            }
        }
    }

    /// <summary>A MAPI item in a typed view (MapiMessage, MapiCalendar, MapiTask, MapiJournal).</summary>
    public interface IMapiMessageItem
    {
    }

    public partial class MapiMessage : IMapiMessageItem
    {
    }

    /// <summary>Base of the typed views: reads the message's named properties by long id.</summary>
    public abstract class MapiItemView : IMapiMessageItem
    {
        internal MapiItemView(MapiMessage message)
        {
            Message = message;
        }

        internal MapiMessage Message { get; }

        public MapiPropertyCollection Properties => Message.Properties;

        internal MapiNamedProperty Named(string nameId) => Message.NamedProperties.Values.OfType<MapiNamedProperty>().FirstOrDefault(p => p.NameId == nameId);

        internal DateTime NamedTime(string nameId) => Named(nameId)?.GetDateTime() ?? DateTime.MinValue;

        internal int NamedInt(string nameId) => Named(nameId)?.GetInt32() ?? 0;

        internal bool NamedBool(string nameId) => Named(nameId)?.GetBoolean() ?? false;

        internal string NamedString(string nameId) => Named(nameId)?.ToString();
    }

    public enum MapiCalendarRecurrenceFrequency
    {
        None = 0,
        Daily = 0x200A,
        Weekly = 0x200B,
        Monthly = 0x200C,
        Yearly = 0x200D,
    }

    public class MapiCalendarRecurrencePattern
    {
        public MapiCalendarRecurrenceFrequency Frequency { get; internal set; }
    }

    public class MapiCalendarEventRecurrence
    {
        public MapiCalendarRecurrencePattern RecurrencePattern { get; internal set; }
    }

    public class MapiCalendar : MapiItemView
    {
        internal MapiCalendar(MapiMessage message) : base(message)
        {
        }

        public DateTime StartDate => NamedTime("820D");

        public DateTime EndDate => NamedTime("820E");

        public string Location => NamedString("8208");

        /// <summary>PidLidAppointmentSubType.</summary>
        public bool IsAllDay => NamedBool("8215");

        /// <summary>The recurrence (its frequency read from PidLidAppointmentRecur), or null.</summary>
        public MapiCalendarEventRecurrence Recurrence
        {
            get
            {
                var blob = Named("8216")?.Data;
                if (blob == null || blob.Length < 6) return null;
                return new MapiCalendarEventRecurrence
                {
                    RecurrencePattern = new MapiCalendarRecurrencePattern { Frequency = (MapiCalendarRecurrenceFrequency)BitConverter.ToUInt16(blob, 4) },
                };
            }
        }

        /// <summary>Writes the appointment as iCalendar.</summary>
        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            // The format argument is ignored and iCalendar text is always written. With
            // AppointmentSaveFormat.Msg, Aspose writes an Outlook .msg instead.
            string Date(DateTime d) => d.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            var ics = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\n");
            ics.Append("SUMMARY:").Append(Message.Subject ?? string.Empty).Append("\r\n");
            if (Location != null) ics.Append("LOCATION:").Append(Location).Append("\r\n");
            if (StartDate != DateTime.MinValue) ics.Append("DTSTART:").Append(Date(StartDate)).Append("\r\n");
            if (EndDate != DateTime.MinValue) ics.Append("DTEND:").Append(Date(EndDate)).Append("\r\n");
            ics.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
            byte[] bytes = Encoding.UTF8.GetBytes(ics.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>PidLidTaskState.</summary>
    public enum MapiTaskState
    {
        NoMatch = 0,
        Unsent = 1,
        AssigneeSent = 2,
        Accepted = 3,
        Declined = 4,
    }

    /// <summary>PidLidTaskOwnership.</summary>
    public enum MapiTaskOwnership
    {
        AssignerOwned = 0,
        Delegated = 1,
        Mine = 2,
    }

    /// <summary>PidLidTaskStatus.</summary>
    public enum MapiTaskStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Complete = 2,
        Waiting = 3,
        Deferred = 4,
    }

    [Flags]
    public enum MapiTaskFlags
    {
        None = 0,
        IsTaskFlagComplete = 1,
    }

    public class MapiTaskUsers
    {
        public string Owner { get; internal set; }

        public string Delegator { get; internal set; }

        public MapiTaskOwnership Ownership { get; internal set; }
    }

    public class MapiTask : MapiItemView
    {
        internal MapiTask(MapiMessage message) : base(message)
        {
        }

        public DateTime StartDate => NamedTime("8104");

        public DateTime DueDate => NamedTime("8105");

        /// <summary>PidLidPercentComplete as a percentage.</summary>
        public int PercentComplete => (int)Math.Round((Named("8102") is MapiProperty p && p.Data.Length >= 8 ? BitConverter.ToDouble(p.Data, 0) : 0) * 100);

        public MapiTaskStatus Status => (MapiTaskStatus)NamedInt("8101");

        public MapiTaskState State => (MapiTaskState)NamedInt("8113");

        /// <summary>PidLidTaskActualEffort, in minutes.</summary>
        public int ActualEffort => NamedInt("8110");

        /// <summary>PidLidTaskEstimatedEffort, in minutes.</summary>
        public int EstimatedEffort => NamedInt("8111");

        public MapiTaskFlags Flags => NamedBool("811C") ? MapiTaskFlags.IsTaskFlagComplete : MapiTaskFlags.None;

        public MapiTaskUsers Users => new MapiTaskUsers { Owner = NamedString("811F"), Delegator = NamedString("8121"), Ownership = (MapiTaskOwnership)NamedInt("8129") };
    }

    public class MapiJournal : MapiItemView
    {
        internal MapiJournal(MapiMessage message) : base(message)
        {
        }

        /// <summary>PidLidLogType.</summary>
        public string BriefDescription => NamedString("8700");

        /// <summary>PidLidLogTypeDesc.</summary>
        public string Description => NamedString("8712");

        public DateTime StartTime => NamedTime("8706");

        public DateTime EndTime => NamedTime("8708");
    }

    public class FollowUpOptions
    {
        public bool IsCompleted { get; internal set; }

        public DateTime DueDate { get; internal set; }

        public DateTime StartDate { get; internal set; }

        public string FlagRequest { get; internal set; }
    }

    public static class FollowUpManager
    {
        /// <summary>The follow-up flag of a message: PR_FLAG_STATUS complete, the to-do dates and PidLidFlagRequest.</summary>
        public static FollowUpOptions GetOptions(MapiMessage message)
        {
            var named = message.NamedProperties.Values.OfType<MapiNamedProperty>().ToList();
            DateTime Time(string id) => named.FirstOrDefault(p => p.NameId == id)?.GetDateTime() ?? DateTime.MinValue;
            return new FollowUpOptions
            {
                IsCompleted = message.Properties.TryGetValue(MapiPropertyTag.PR_FLAG_STATUS, out var status) && status.GetInt32() == 1,
                StartDate = Time("8104"),
                DueDate = Time("8105"),
                FlagRequest = named.FirstOrDefault(p => p.NameId == "8530")?.ToString(),
            };
        }
    }

    internal static class MapiText
    {
        /// <summary>A string property by id: the Unicode form, else the 8-bit one.</summary>
        public static string Get(MapiPropertyCollection properties, int id)
        {
            if (properties.TryGetValue(((long)id << 16) | 0x001F, out var w)) return w.GetString();
            if (properties.TryGetValue(((long)id << 16) | 0x001E, out var a)) return a.ToString();
            return null;
        }
    }
}
