// Part of the stand-in for Independentsoft.Msg (paid, not served): attachments, recipients and the
// enumerations of Outlook's property values, each kept in its MAPI property as in a .msg file.
using System;
using System.Collections.Generic;
using System.IO;
using Independentsoft.IO.StructuredStorage;

namespace Independentsoft.Msg
{
    public class RecipientList : List<Recipient>
    {
    }

    public class AttachmentList : List<Attachment>
    {
    }

    public class Recipient
    {
        internal PropertyBag Properties { get; } = new PropertyBag();

        public string DisplayName { get => Properties.GetString(0x3001); set => Properties.SetString(0x3001, value); }

        public string AddressType { get => Properties.GetString(0x3002); set => Properties.SetString(0x3002, value); }

        public string EmailAddress { get => Properties.GetString(0x3003); set => Properties.SetString(0x3003, value); }

        public string SmtpAddress { get => Properties.GetString(0x39FE); set => Properties.SetString(0x39FE, value); }

        /// <summary>To, Cc, Bcc; for appointments and meeting items Required, Optional, Resource
        /// (PR_RECIPIENT_TYPE 1, 2, 3).</summary>
        public RecipientType RecipientType { get; set; }

        internal void SetTypeFromMapi(int value, bool meeting)
        {
            switch (value & 0x0F)
            {
                case 1: RecipientType = meeting ? RecipientType.Required : RecipientType.To; break;
                case 2: RecipientType = meeting ? RecipientType.Optional : RecipientType.Cc; break;
                case 3: RecipientType = meeting ? RecipientType.Resource : RecipientType.Bcc; break;
                default: RecipientType = RecipientType.None; break;
            }
        }

        internal int MapiType()
        {
            switch (RecipientType)
            {
                case RecipientType.To:
                case RecipientType.Required: return 1;
                case RecipientType.Cc:
                case RecipientType.Optional: return 2;
                case RecipientType.Bcc:
                case RecipientType.Resource: return 3;
                default: return 0;
            }
        }
    }

    public class Attachment
    {
        private byte[] dataObject;

        internal PropertyBag Properties { get; } = new PropertyBag();

        public string DisplayName { get => Properties.GetString(0x3001); set => Properties.SetString(0x3001, value); }

        public string FileName { get => Properties.GetString(0x3704); set => Properties.SetString(0x3704, value); }

        public string LongFileName { get => Properties.GetString(0x3707); set => Properties.SetString(0x3707, value); }

        public string PathName { get => Properties.GetString(0x3708); set => Properties.SetString(0x3708, value); }

        public string LongPathName { get => Properties.GetString(0x370D); set => Properties.SetString(0x370D, value); }

        public string Extension { get => Properties.GetString(0x3703); set => Properties.SetString(0x3703, value); }

        public string MimeTag { get => Properties.GetString(0x370E); set => Properties.SetString(0x370E, value); }

        public string ContentId { get => Properties.GetString(0x3712); set => Properties.SetString(0x3712, value); }

        public string ContentLocation { get => Properties.GetString(0x3713); set => Properties.SetString(0x3713, value); }

        public string ContentDisposition { get => Properties.GetString(0x3716); set => Properties.SetString(0x3716, value); }

        public DateTime CreationTime { get => Properties.GetTime(0x3007); set => Properties.SetTime(0x3007, value); }

        public DateTime LastModificationTime { get => Properties.GetTime(0x3008); set => Properties.SetTime(0x3008, value); }

        public long Size { get => Properties.GetInt(0x0E20); set => Properties.SetInt(0x0E20, (int)value); }

        /// <summary>PR_ATTACH_METHOD; an OLE object (6) reads as Ole.</summary>
        public AttachmentMethod Method
        {
            get
            {
                int method = Properties.GetInt(0x3705);
                return method == 1 ? AttachmentMethod.Embedded : (AttachmentMethod)method;
            }
            set => Properties.SetInt(0x3705, value == AttachmentMethod.OleStorage ? 6 : value == AttachmentMethod.Embedded ? 1 : (int)value);
        }

        public ObjectType ObjectType { get => (ObjectType)Properties.GetInt(0x0FFE); set => Properties.SetInt(0x0FFE, (int)value); }

        /// <summary>The attachment's bytes (PR_ATTACH_DATA_BIN).</summary>
        public byte[] Data { get => Properties.GetBinary(MsgFormat.AttachDataId); set => Properties.SetBinary(MsgFormat.AttachDataId, value); }

        /// <summary>An embedded message (method EmbeddedMessage), else null.</summary>
        public Message EmbeddedMessage { get; set; }

        /// <summary>The storage of an OLE object attachment, else null.</summary>
        public Storage DataObjectStorage { get; set; }

        /// <summary>The OLE object storage written out as a compound file, else null.</summary>
        public byte[] DataObject
        {
            get
            {
                if (dataObject == null && DataObjectStorage != null)
                {
                    var file = new CompoundFile();
                    file.Root.DirectoryEntries.AddRange(DataObjectStorage.DirectoryEntries);
                    dataObject = file.GetBytes();
                }
                return dataObject;
            }
            set => dataObject = value;
        }

        /// <summary>The attachment's bytes as Save writes them.</summary>
        public byte[] GetBytes()
        {
            using (var stream = new MemoryStream())
            {
                Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>Writes the attachment: an embedded message as a .msg, an OLE object as a
        /// compound file, else its data.</summary>
        public void Save(System.IO.Stream stream)
        {
            if (EmbeddedMessage != null)
            {
                EmbeddedMessage.Save(stream);
                return;
            }
            byte[] bytes = DataObjectStorage != null ? DataObject : Data ?? new byte[0];
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Save(string filePath)
        {
            Save(filePath, false);
        }

        public void Save(string filePath, bool overwrite)
        {
            using (var file = new FileStream(filePath, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                Save(file);
            }
        }
    }

    public enum RecipientType { None = 0, To = 1, Cc = 2, Bcc = 3, Required = 4, Optional = 5, Resource = 6 }

    /// <summary>PR_ATTACH_METHOD values; Embedded is a file attached by value.</summary>
    public enum AttachmentMethod { None = 0, Embedded = 1, ByReference = 2, ByReferenceResolve = 3, ByReferenceOnly = 4, EmbeddedMessage = 5, Ole = 6, OleStorage = 7 }

    /// <summary>PR_OBJECT_TYPE values.</summary>
    public enum ObjectType { None = 0, Store = 1, AddressBook = 2, Folder = 3, AddressBookContainer = 4, Message = 5, MailUser = 6, Attachment = 7, DistributionList = 8 }

    public enum Importance { Low = 0, Normal = 1, High = 2 }

    public enum Sensitivity { None = 0, Personal = 1, Private = 2, Confidential = 3 }

    public enum FlagStatus { None = 0, Complete = 1, Marked = 2 }

    /// <summary>PR_LAST_VERB_EXECUTED values.</summary>
    public enum LastVerbExecuted { None = 0, ReplyToSender = 102, ReplyToAll = 103, Forward = 104 }

    /// <summary>PidLidTaskStatus; 0 (not started) reads as None.</summary>
    public enum TaskStatus { None = 0, InProgress = 1, Complete = 2, WaitingOnOthers = 3, Deferred = 4 }

    /// <summary>PidLidAppointmentStateFlags; 0 (no meeting) reads as None.</summary>
    public enum MeetingStatus { None = 0, Meeting = 1, Received = 3, Canceled = 5, ReceivedAndCanceled = 7 }

    /// <summary>PidLidRecurrenceType.</summary>
    public enum RecurrenceType { None = 0, Daily = 1, Weekly = 2, Monthly = 3, Yearly = 4 }

    /// <summary>PidLidTaskOwnership.</summary>
    public enum TaskOwnership { NewTask = 0, Delegated = 1, Own = 2 }

    /// <summary>PidLidTaskAcceptanceState.</summary>
    public enum TaskDelegationState { NotDelegated = 0, Unknown = 1, Accepted = 2, Declined = 3 }

    /// <summary>The flags of PR_STORE_SUPPORT_MASK.</summary>
    [Flags]
    public enum StoreSupportMask
    {
        EntryIdUnique = 0x1, ReadOnly = 0x2, SearchOk = 0x4, ModifyOk = 0x8, CreateOk = 0x10, AttachOk = 0x20,
        OleOk = 0x40, SubmitOk = 0x80, NotifyOk = 0x100, MultiValuePropertiesOk = 0x200, CategorizeOk = 0x400,
        RtfOk = 0x800, RestrictionOk = 0x1000, SortOk = 0x2000, PublicFolders = 0x4000, UncompressedRtf = 0x8000,
        HtmlOk = 0x10000, AnsiOk = 0x20000, UnicodeOk = 0x40000, LocalStore = 0x80000, ItemProcessing = 0x200000,
        PusherOk = 0x800000, HasSearches = 0x1000000, FullTextQueryOk = 0x2000000, FilterSearchOk = 0x4000000,
        RulesOk = 0x10000000,
    }
}
