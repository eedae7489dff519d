// Stand-in for Aspose.Email.Mapi (MapiMessage, MapiAttachment, MapiPropertyContainer,
// MapiProperty, MapiPropertyTag), for the members the data wrangler (054) calls. A message holds
// its MAPI properties by tag; Save writes an Outlook .msg file through the MsgKit package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Aspose.Email.Mapi
{
    /// <summary>MAPI property tags (id in the high word, type in the low word), as the library names them.</summary>
    public static partial class MapiPropertyTag
    {
        public const long PR_MESSAGE_CLASS_W = 0x001A001F;
        public const long PR_SUBJECT_W = 0x0037001F;
        public const long PR_CLIENT_SUBMIT_TIME = 0x00390040;
        public const long PR_SENDER_EMAIL_ADDRESS_W = 0x0C1F001F;
        public const long PR_DISPLAY_TO_W = 0x0E04001F;
        public const long PR_MESSAGE_DELIVERY_TIME = 0x0E060040;
        public const long PR_MESSAGE_SIZE = 0x0E080003;
        public const long PR_BODY_W = 0x1000001F;
        public const long PR_ATTACH_DATA_BIN = 0x37010102;
        public const long PR_ATTACH_FILENAME_W = 0x3704001F;
        public const long PR_ATTACH_METHOD = 0x37050003;
        public const long PR_DISPLAY_NAME_W = 0x3001001F;
    }

    public partial class MapiProperty
    {
        public MapiProperty(long tag, byte[] data)
        {
            Tag = tag;
            Data = data ?? new byte[0];
        }

        public long Tag { get; }

        public byte[] Data { get; }

        public short GetShort() => BitConverter.ToInt16(Pad(2), 0);

        public int GetInt32() => BitConverter.ToInt32(Pad(4), 0);

        public long GetLong() => Data.Length >= 8 ? BitConverter.ToInt64(Data, 0) : GetInt32();

        /// <summary>A PT_SYSTIME value (FILETIME, UTC).</summary>
        public DateTime GetDateTime() => DateTime.FromFileTimeUtc(BitConverter.ToInt64(Pad(8), 0));

        public string GetString() => Encoding.Unicode.GetString(Data).TrimEnd('\0');

        private byte[] Pad(int length)
        {
            if (Data.Length >= length)
            {
                return Data;
            }

            var padded = new byte[length];
            Array.Copy(Data, padded, Data.Length);
            return padded;
        }

        internal static MapiProperty FromString(long tag, string value) => new MapiProperty(tag, Encoding.Unicode.GetBytes(value ?? string.Empty));

        internal static MapiProperty FromInt32(long tag, int value) => new MapiProperty(tag, BitConverter.GetBytes(value));

        internal static MapiProperty FromDateTime(long tag, DateTime value) => new MapiProperty(tag, BitConverter.GetBytes(value.ToUniversalTime().ToFileTimeUtc()));
    }

    public partial class MapiPropertyCollection : Dictionary<long, MapiProperty>
    {
        internal void Set(MapiProperty property) => this[property.Tag] = property;

        internal string GetString(long tag) => TryGetValue(tag, out var p) ? p.GetString() : null;

        internal DateTime? GetDateTime(long tag) => TryGetValue(tag, out var p) ? p.GetDateTime() : (DateTime?)null;
    }

    public class MapiPropertyContainer
    {
        public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();

        public void SetProperty(MapiProperty property) => Properties.Set(property);
    }

    public partial class MapiAttachment : MapiPropertyContainer
    {
        public string LongFileName
        {
            get => Properties.GetString(MapiPropertyTag.PR_ATTACH_FILENAME_W);
            set => SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_ATTACH_FILENAME_W, value));
        }

        public byte[] BinaryData
        {
            get => Properties.TryGetValue(MapiPropertyTag.PR_ATTACH_DATA_BIN, out var p) ? p.Data : null;
            set => SetProperty(new MapiProperty(MapiPropertyTag.PR_ATTACH_DATA_BIN, value));
        }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
        /// <summary>Adds a file attachment (PR_ATTACH_METHOD = ATTACH_BY_VALUE).</summary>
        public void Add(string name, byte[] data)
        {
            var attachment = new MapiAttachment { LongFileName = name, BinaryData = data };
            attachment.SetProperty(MapiProperty.FromInt32(MapiPropertyTag.PR_ATTACH_METHOD, 1));
            Add(attachment);
        }
    }

    public partial class MapiMessage : MapiPropertyContainer, IDisposable
    {
        public MapiMessage()
        {
            MessageClass = "IPM.Note";
        }

        public MapiMessage(string from, string to, string subject, string body) : this()
        {
            SenderEmailAddress = from;
            DisplayTo = to;
            Subject = subject;
            Body = body;
        }

        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();

        public string Subject
        {
            get => Properties.GetString(MapiPropertyTag.PR_SUBJECT_W);
            set => SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_SUBJECT_W, value));
        }

        public string MessageClass
        {
            get => Properties.GetString(MapiPropertyTag.PR_MESSAGE_CLASS_W);
            set => SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_MESSAGE_CLASS_W, value));
        }

        public string Body
        {
            get => Properties.GetString(MapiPropertyTag.PR_BODY_W);
            set => SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_BODY_W, value));
        }

        public string SenderEmailAddress
        {
            get => Properties.GetString(MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS_W);
            set => SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_SENDER_EMAIL_ADDRESS_W, value));
        }

        public string DisplayTo
        {
            get => Properties.GetString(MapiPropertyTag.PR_DISPLAY_TO_W);
            set => SetProperty(MapiProperty.FromString(MapiPropertyTag.PR_DISPLAY_TO_W, value));
        }

        public DateTime ClientSubmitTime
        {
            get => Properties.GetDateTime(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME) ?? DateTime.MinValue;
            set => SetProperty(MapiProperty.FromDateTime(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, value));
        }

        public DateTime DeliveryTime
        {
            get => Properties.GetDateTime(MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME) ?? DateTime.MinValue;
            set => SetProperty(MapiProperty.FromDateTime(MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, value));
        }

        /// <summary>Writes the message as an Outlook .msg file (through MsgKit).</summary>
        public void Save(Stream stream)
        {
            // Only the sender, the To recipients split from DisplayTo, the subject, the plain-text
            // body, the submit time and the attachments reach the file. The message class, the
            // delivery time and every other property are dropped, whereas Aspose writes the
            // message's own properties.
            var sender = SenderEmailAddress ?? string.Empty;
            using (var email = new MsgKit.Email(new MsgKit.Sender(sender, sender), Subject ?? string.Empty))
            {
                foreach (var to in (DisplayTo ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    email.Recipients.AddTo(to.Trim(), to.Trim());
                }

                email.BodyText = Body ?? string.Empty;
                if (Properties.ContainsKey(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME))
                {
                    email.SentOn = ClientSubmitTime;
                }

                foreach (var attachment in Attachments)
                {
                    email.Attachments.Add(new MemoryStream(attachment.BinaryData ?? new byte[0]), attachment.LongFileName ?? "attachment");
                }

                email.Save(stream);
            }
        }

        public void Dispose()
        {
        }
    }
}
