// Stand-in for Aspose.Email.Storage.Pst (PersonalStorage, FolderInfo, MessageInfo, StoreInfo),
// for the members the data wrangler (054) calls. No served package reads or writes Outlook PST
// files, so this is a plain stand-in: a store it creates begins with the PST header ("!BDN",
// client magic "SM", Unicode version 23) and holds its folders and messages (their MAPI
// properties and attachments) as XML after the header. FromFile refuses a file without the PST
// header, and a real Outlook PST (whose node B-trees it does not read), with an exception, as the
// library does for a damaged store. Every change is written back to the file at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Ansi,
        Unicode,
    }

    public partial class StoreInfo
    {
        private readonly PersonalStorage _pst;

        internal StoreInfo(PersonalStorage pst)
        {
            _pst = pst;
        }

        public string DisplayName => _pst.StoreName;

        public void ChangeDisplayName(string name)
        {
            _pst.StoreName = name;
            _pst.Save();
        }
    }

    public partial class MessageInfo
    {
        internal MessageInfo(FolderInfo folder, MapiMessage message, string entryId)
        {
            Folder = folder;
            Message = message;
            EntryIdString = entryId;
        }

        internal FolderInfo Folder { get; }

        internal MapiMessage Message { get; }

        public string EntryIdString { get; }

        public string Subject => Message.Subject;

        public string MessageClass => Message.MessageClass;

        public MapiPropertyCollection Properties => Message.Properties;
    }

    public class MessageInfoCollection : List<MessageInfo>
    {
        internal MessageInfoCollection(IEnumerable<MessageInfo> messages) : base(messages)
        {
        }
    }

    public class FolderInfo
    {
        private readonly PersonalStorage _pst;
        private readonly List<FolderInfo> _folders = new List<FolderInfo>();
        private readonly List<MessageInfo> _messages = new List<MessageInfo>();

        internal FolderInfo(PersonalStorage pst, FolderInfo parent, string name, string entryId)
        {
            _pst = pst;
            Parent = parent;
            DisplayName = name;
            EntryIdString = entryId;
        }

        internal FolderInfo Parent { get; }

        internal List<FolderInfo> Folders => _folders;

        internal List<MessageInfo> Messages => _messages;

        public string DisplayName { get; private set; }

        public string EntryIdString { get; }

        public bool HasSubFolders => _folders.Count > 0;

        public int ContentCount => _messages.Count;

        public IEnumerable<FolderInfo> EnumerateFolders() => _folders.ToList();

        public IEnumerable<MessageInfo> EnumerateMessages() => _messages.ToList();

        public FolderInfoCollection GetSubFolders() => new FolderInfoCollection(_folders);

        /// <summary>Messages from <paramref name="startIndex"/>, at most <paramref name="count"/> of them.</summary>
        public MessageInfoCollection GetContents(int startIndex, int count) => new MessageInfoCollection(_messages.Skip(startIndex).Take(count));

        /// <summary>The direct subfolder of that name (case-insensitive), or null.</summary>
        public FolderInfo GetSubFolder(string name) => _folders.FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));

        public FolderInfo AddSubFolder(string name)
        {
            if (GetSubFolder(name) != null)
            {
                throw new InvalidOperationException($"The folder '{DisplayName}' already has a subfolder named '{name}'.");
            }

            var folder = new FolderInfo(_pst, this, name, _pst.NewEntryId());
            _folders.Add(folder);
            _pst.Save();
            return folder;
        }

        public void ChangeDisplayName(string name)
        {
            DisplayName = name;
            _pst.Save();
        }

        /// <summary>Adds a copy of the message and returns its entry id.</summary>
        public string AddMessage(MapiMessage message)
        {
            var copy = PersonalStorage.Copy(message);
            // The store keeps the message's size (its property and attachment data), as PR_MESSAGE_SIZE.
            var size = copy.Properties.Values.Where(p => p.Tag != MapiPropertyTag.PR_MESSAGE_SIZE).Sum(p => (long)p.Data.Length)
                       + copy.Attachments.SelectMany(a => a.Properties.Values).Sum(p => (long)p.Data.Length);
            copy.SetProperty(new MapiProperty(MapiPropertyTag.PR_MESSAGE_SIZE, BitConverter.GetBytes((int)size)));
            var entryId = _pst.NewEntryId();
            _messages.Add(new MessageInfo(this, copy, entryId));
            _pst.Save();
            return entryId;
        }

        /// <summary>The display names from the root down to this folder, joined by backslashes.</summary>
        public string RetrieveFullPath()
        {
            var names = new List<string>();
            for (var f = this; f != null; f = f.Parent)
            {
                names.Insert(0, f.DisplayName);
            }

            return string.Join("\\", names);
        }
    }

    public class FolderInfoCollection : List<FolderInfo>
    {
        internal FolderInfoCollection(IEnumerable<FolderInfo> folders) : base(folders)
        {
        }
    }

    public partial class PersonalStorage : IDisposable
    {
        private static readonly byte[] Header = { 0x21, 0x42, 0x44, 0x4E, 0, 0, 0, 0, 0x53, 0x4D, 23, 0 };
        private const string Marker = "<!-- stand-in store -->";

        private readonly string _path;
        private int _nextId;

        private PersonalStorage(string path)
        {
            _path = path;
            Store = new StoreInfo(this);
        }

        public FolderInfo RootFolder { get; private set; }

        public StoreInfo Store { get; }

        internal string StoreName { get; set; }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            // The version argument is ignored, so every store gets the Unicode header.
            // Aspose.Email creates an ANSI store for FileFormatVersion.Ansi.
            var pst = new PersonalStorage(path) { StoreName = Path.GetFileNameWithoutExtension(path) };
            pst.RootFolder = new FolderInfo(pst, null, string.Empty, pst.NewEntryId());
            pst.Save();
            return pst;
        }

        public static PersonalStorage FromFile(string path)
        {
            byte[] bytes;
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                bytes = new byte[file.Length];
                var read = 0;
                while (read < bytes.Length)
                {
                    read += file.Read(bytes, read, bytes.Length - read);
                }
            }

            if (bytes.Length < Header.Length || bytes[0] != 0x21 || bytes[1] != 0x42 || bytes[2] != 0x44 || bytes[3] != 0x4E)
            {
                throw new InvalidDataException("PST file is corrupted or format is not supported: the file has no PST header.");
            }

            var text = Encoding.UTF8.GetString(bytes, Header.Length, bytes.Length - Header.Length);
            if (!text.StartsWith(Marker, StringComparison.Ordinal))
            {
                throw new NotSupportedException("The stand-in reads only the stores it wrote; this PST's node and block B-trees are not read.");
            }

            var pst = new PersonalStorage(path);
            var root = XElement.Parse(text.Substring(Marker.Length));
            pst.StoreName = (string)root.Attribute("name");
            pst._nextId = (int?)root.Attribute("nextId") ?? 0;
            pst.RootFolder = ReadFolder(pst, null, root.Element("folder"));
            return pst;
        }

        public MapiMessage ExtractMessage(string entryId)
        {
            var info = AllFolders(RootFolder).SelectMany(f => f.Messages).FirstOrDefault(m => m.EntryIdString == entryId);
            if (info == null)
            {
                throw new ArgumentException($"No message has the entry id '{entryId}'.", nameof(entryId));
            }

            return Copy(info.Message);
        }

        public FolderInfo GetFolderById(string entryId)
        {
            return AllFolders(RootFolder).FirstOrDefault(f => f.EntryIdString == entryId);
        }

        /// <summary>
        /// Nothing is released here because every change has already been written to the file.
        /// Aspose.Email's Dispose closes the open store.
        /// </summary>
        public void Dispose()
        {
        }

        internal string NewEntryId()
        {
            _nextId++;
            return $"00000000{_nextId:X8}";
        }

        /// <summary>
        /// Only the message's and its attachments' plain properties are copied. Recipients, named
        /// properties and attachment object data are dropped, whereas Aspose.Email keeps them in
        /// the store.
        /// </summary>
        internal static MapiMessage Copy(MapiMessage message)
        {
            var copy = new MapiMessage();
            foreach (var property in message.Properties.Values)
            {
                copy.SetProperty(new MapiProperty(property.Tag, (byte[])property.Data.Clone()));
            }

            foreach (var attachment in message.Attachments)
            {
                var a = new MapiAttachment();
                foreach (var property in attachment.Properties.Values)
                {
                    a.SetProperty(new MapiProperty(property.Tag, (byte[])property.Data.Clone()));
                }

                copy.Attachments.Add(a);
            }

            return copy;
        }

        internal void Save()
        {
            var root = new XElement("store", new XAttribute("name", StoreName ?? string.Empty), new XAttribute("nextId", _nextId), WriteFolder(RootFolder));
            var body = Encoding.UTF8.GetBytes(Marker + root.ToString(SaveOptions.DisableFormatting));
            using (var file = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                file.Write(Header, 0, Header.Length);
                file.Write(body, 0, body.Length);
            }
        }

        private static IEnumerable<FolderInfo> AllFolders(FolderInfo folder)
        {
            yield return folder;
            foreach (var child in folder.Folders.SelectMany(AllFolders))
            {
                yield return child;
            }
        }

        private static XElement WriteFolder(FolderInfo folder)
        {
            return new XElement("folder",
                new XAttribute("id", folder.EntryIdString),
                new XAttribute("name", folder.DisplayName ?? string.Empty),
                folder.Messages.Select(m => new XElement("message",
                    new XAttribute("id", m.EntryIdString),
                    WriteProperties(m.Message),
                    m.Message.Attachments.Select(a => new XElement("attachment", WriteProperties(a))))),
                folder.Folders.Select(WriteFolder));
        }

        private static IEnumerable<XElement> WriteProperties(MapiPropertyContainer container)
        {
            return container.Properties.Values.Select(p => new XElement("property", new XAttribute("tag", p.Tag.ToString("X8")), Convert.ToBase64String(p.Data)));
        }

        private static FolderInfo ReadFolder(PersonalStorage pst, FolderInfo parent, XElement element)
        {
            var folder = new FolderInfo(pst, parent, (string)element.Attribute("name"), (string)element.Attribute("id"));
            foreach (var m in element.Elements("message"))
            {
                var message = new MapiMessage();
                ReadProperties(message, m);
                foreach (var a in m.Elements("attachment"))
                {
                    var attachment = new MapiAttachment();
                    ReadProperties(attachment, a);
                    message.Attachments.Add(attachment);
                }

                folder.Messages.Add(new MessageInfo(folder, message, (string)m.Attribute("id")));
            }

            foreach (var f in element.Elements("folder"))
            {
                folder.Folders.Add(ReadFolder(pst, folder, f));
            }

            return folder;
        }

        private static void ReadProperties(MapiPropertyContainer container, XElement element)
        {
            foreach (var p in element.Elements("property"))
            {
                container.SetProperty(new MapiProperty(Convert.ToInt64((string)p.Attribute("tag"), 16), Convert.FromBase64String(p.Value)));
            }
        }
    }
}
