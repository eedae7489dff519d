// Stand-in for Independentsoft PST .NET (Independentsoft.Pst; paid, not served by any registry, and
// no served package reads Outlook .pst/.ost files): the members its callers use. This stand-in
// reads no PST: the constructor refuses every file with NotSupportedException, so a caller stops
// there as it would on a file the library can't open. (The program's own pure-managed PST engine
// reads PST files by another path.)
using System;
using System.Collections.Generic;
using System.IO;

namespace Independentsoft.Pst
{
    public class PstFile : IDisposable
    {
        public PstFile(Stream stream)
        {
            throw new NotSupportedException("Independentsoft PST .NET is not available here: this stand-in opens no PST file.");
        }

        public Folder Root { get; }

        public Folder MailboxRoot { get; }

        public MessageStore MessageStore { get; }

        public EncryptionType EncryptionType { get; }

        public Folder GetFolder(long id) => null;

        public Item GetItem(byte[] entryId) => null;

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class MessageStore
    {
        public string DisplayName { get; set; }

        public string Comment { get; set; }

        public long PasswordCheckSum { get; set; }
    }

    public class Folder
    {
        public long Id { get; set; }

        public long ParentId { get; set; }

        public string DisplayName { get; set; }

        public int ChildrenCount { get; set; }

        public IList<Folder> GetFolders(bool recursive) => new List<Folder>();

        public IList<Item> GetItems() => new List<Item>();

        public IList<Item> GetItems(int start, int end) => new List<Item>();
    }

    public class Item
    {
        public byte[] EntryId { get; set; }

        public long ParentId { get; set; }

        public string Subject { get; set; }

        public string MessageClass { get; set; }

        public string InternetMessageId { get; set; }

        public long Size { get; set; }

        public FlagIcon FlagIcon { get; set; }

        public IList<MessageFlag> MessageFlags { get; } = new List<MessageFlag>();

        public PropertyTable Table { get; } = new PropertyTable();

        public Independentsoft.Msg.Message GetMessageFile() => null;
    }

    public class PropertyTable
    {
        public PropertyTableEntries Entries { get; } = new PropertyTableEntries();
    }

    public class PropertyTableEntries
    {
        private readonly Dictionary<int, PropertyTableEntry> entries = new Dictionary<int, PropertyTableEntry>();

        /// <summary>The entry of that tag, or null.</summary>
        public PropertyTableEntry this[PropertyTag tag] => entries.TryGetValue(tag.Id, out var entry) ? entry : null;
    }

    public class PropertyTableEntry
    {
        public object Value { get; set; }

        public string GetStringValue() => Value as string;
    }

    public class PropertyTag
    {
        public PropertyTag(int id, PropertyType type)
        {
            Id = id;
            Type = type;
        }

        public int Id { get; }

        public PropertyType Type { get; }
    }

    public enum PropertyType { Integer16 = 0x0002, Integer32 = 0x0003, Boolean = 0x000B, Integer64 = 0x0014, String8 = 0x001E, String = 0x001F, Time = 0x0040, Binary = 0x0102 }

    /// <summary>PR_MESSAGE_FLAGS bits.</summary>
    public enum MessageFlag { Read = 0x1, Unmodified = 0x2, Submit = 0x4, Unsent = 0x8, HasAttachment = 0x10, FromMe = 0x20, Associated = 0x40 }

    /// <summary>PR_FLAG_ICON values.</summary>
    public enum FlagIcon { None = 0, Purple = 1, Orange = 2, Green = 3, Yellow = 4, Blue = 5, Red = 6 }

    public enum EncryptionType { None = 0, Compressible = 1, High = 2 }
}
