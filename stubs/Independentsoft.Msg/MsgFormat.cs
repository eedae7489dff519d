// Part of the stand-in for Independentsoft.Msg (paid, not served): reads and writes the Outlook
// .msg format (MS-OXMSG) over the compound-file tree of the Independentsoft.IO.StructuredStorage
// stand-in: the property streams, the substorage streams of strings and binaries, recipients,
// attachments, embedded messages, OLE attachment storages and the named-property map. The
// compressed RTF body (MS-OXRTFCP) is decompressed on reading and written uncompressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Independentsoft.IO.StructuredStorage;
using CfbStream = Independentsoft.IO.StructuredStorage.Stream;

namespace Independentsoft.Msg
{
    internal static class MsgFormat
    {
        private const string PropertiesStream = "__properties_version1.0";
        private const string NameIdStorage = "__nameid_version1.0";
        private const string RecipientPrefix = "__recip_version1.0_#";
        private const string AttachmentPrefix = "__attach_version1.0_#";
        private const string SubstgPrefix = "__substg1.0_";
        internal const ushort AttachDataId = 0x3701;

        // ---- reading ----

        internal static List<NamedKey> ReadNameMap(DirectoryEntryList root)
        {
            var names = new List<NamedKey>();
            if (!(root[NameIdStorage] is Storage nameId)) return names;
            byte[] guids = (nameId.DirectoryEntries[SubstgPrefix + "00020102"] as CfbStream)?.Buffer ?? new byte[0];
            byte[] entries = (nameId.DirectoryEntries[SubstgPrefix + "00030102"] as CfbStream)?.Buffer ?? new byte[0];
            byte[] strings = (nameId.DirectoryEntries[SubstgPrefix + "00040102"] as CfbStream)?.Buffer ?? new byte[0];
            var byIndex = new SortedDictionary<int, NamedKey>();
            for (int i = 0; i + 8 <= entries.Length; i += 8)
            {
                uint idOrOffset = BitConverter.ToUInt32(entries, i);
                ushort kindAndGuid = BitConverter.ToUInt16(entries, i + 4);
                ushort propIndex = BitConverter.ToUInt16(entries, i + 6);
                int guidIndex = kindAndGuid >> 1;
                Guid set = guidIndex == 1 ? PropertySets.Mapi
                    : guidIndex == 2 ? PropertySets.PublicStrings
                    : (guidIndex - 3) * 16 + 16 <= guids.Length ? new Guid(guids.Skip((guidIndex - 3) * 16).Take(16).ToArray()) : Guid.Empty;
                NamedKey key;
                if ((kindAndGuid & 1) == 0)
                {
                    key = new NamedKey(set, idOrOffset);
                }
                else
                {
                    int offset = (int)idOrOffset;
                    if (offset + 4 > strings.Length) continue;
                    int length = BitConverter.ToInt32(strings, offset);
                    key = new NamedKey(set, Encoding.Unicode.GetString(strings, offset + 4, Math.Min(length, strings.Length - offset - 4)));
                }
                byIndex[propIndex] = key;
            }
            foreach (var pair in byIndex)
            {
                while (names.Count < pair.Key) names.Add(new NamedKey(Guid.Empty, uint.MaxValue));
                names.Add(pair.Value);
            }
            return names;
        }

        /// <summary>Reads the properties of one object (message, recipient or attachment) whose
        /// property stream has a header of <paramref name="headerSize"/> bytes.</summary>
        internal static void ReadProperties(DirectoryEntryList entries, int headerSize, PropertyBag bag, List<NamedKey> names)
        {
            byte[] props = (entries[PropertiesStream] as CfbStream)?.Buffer ?? new byte[0];
            for (int i = headerSize; i + 16 <= props.Length; i += 16)
            {
                uint tag = BitConverter.ToUInt32(props, i);
                ushort type = (ushort)(tag & 0xFFFF);
                ushort id = (ushort)(tag >> 16);
                if (PropertyTypes.IsFixed(type))
                {
                    object value = ReadFixed(type, props, i + 8);
                    if (value != null) Store(bag, names, id, type, value);
                }
            }

            Encoding encoding = CodePageEncoding(bag);
            foreach (var entry in entries)
            {
                if (entry.Name.Length != SubstgPrefix.Length + 8 || !entry.Name.StartsWith(SubstgPrefix, StringComparison.OrdinalIgnoreCase)) continue;
                if (!uint.TryParse(entry.Name.Substring(SubstgPrefix.Length), System.Globalization.NumberStyles.HexNumber, null, out uint tag)) continue;
                ushort type = (ushort)(tag & 0xFFFF);
                ushort id = (ushort)(tag >> 16);
                object value = null;
                if (entry is Storage storage)
                {
                    if (type == PropertyTypes.Object) value = storage;
                }
                else if (entry is CfbStream stream)
                {
                    byte[] data = stream.Buffer ?? new byte[0];
                    switch (type)
                    {
                        case PropertyTypes.Unicode: value = Encoding.Unicode.GetString(data).TrimEnd('\0'); break;
                        case PropertyTypes.String8: value = encoding.GetString(data).TrimEnd('\0'); break;
                        case PropertyTypes.Binary: value = data; break;
                        case PropertyTypes.Clsid: value = data.Length >= 16 ? new Guid(data.Take(16).ToArray()) : (object)null; break;
                        case PropertyTypes.MultiUnicode:
                        case PropertyTypes.MultiString8:
                        case PropertyTypes.MultiBinary:
                            value = ReadMultiValued(entries, entry.Name, type, data, encoding);
                            break;
                    }
                }
                if (value != null) Store(bag, names, id, type, value);
            }
        }

        internal static void ReadMessage(Message message, DirectoryEntryList entries, int headerSize, List<NamedKey> names)
        {
            ReadProperties(entries, headerSize, message.Properties, names);
            bool meeting = IsMeetingClass(message.MessageClass);
            foreach (var storage in entries.OfType<Storage>().Where(s => s.Name.StartsWith(RecipientPrefix, StringComparison.OrdinalIgnoreCase)).OrderBy(s => s.Name))
            {
                var recipient = new Recipient();
                ReadProperties(storage.DirectoryEntries, 8, recipient.Properties, names);
                recipient.SetTypeFromMapi(recipient.Properties.GetInt(0x0C15), meeting);
                message.Recipients.Add(recipient);
            }
            foreach (var storage in entries.OfType<Storage>().Where(s => s.Name.StartsWith(AttachmentPrefix, StringComparison.OrdinalIgnoreCase)).OrderBy(s => s.Name))
            {
                var attachment = new Attachment();
                ReadProperties(storage.DirectoryEntries, 8, attachment.Properties, names);
                if (attachment.Properties.Get(AttachDataId) is Storage objectStorage)
                {
                    attachment.Properties.Tagged.Remove(AttachDataId);
                    if (attachment.Properties.GetInt(0x3705) == 5)
                    {
                        var embedded = new Message();
                        ReadMessage(embedded, objectStorage.DirectoryEntries, 24, names);
                        embedded.Subject = embedded.Properties.GetString(0x0037);
                        attachment.EmbeddedMessage = embedded;
                    }
                    else
                    {
                        attachment.DataObjectStorage = objectStorage;
                    }
                }
                message.Attachments.Add(attachment);
            }
        }

        internal static bool IsMeetingClass(string messageClass)
        {
            return messageClass != null && (messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase)
                || messageClass.StartsWith("IPM.Schedule.Meeting", StringComparison.OrdinalIgnoreCase));
        }

        private static void Store(PropertyBag bag, List<NamedKey> names, ushort id, ushort type, object value)
        {
            if (id >= 0x8000 && id - 0x8000 < names.Count && names[id - 0x8000].Id != uint.MaxValue)
                bag.Named[names[id - 0x8000]] = new PropertyValue(type, value);
            else
                bag.Tagged[id] = new PropertyValue(type, value);
        }

        private static object ReadFixed(ushort type, byte[] data, int offset)
        {
            switch (type)
            {
                case PropertyTypes.Short: return BitConverter.ToInt16(data, offset);
                case PropertyTypes.Long:
                case PropertyTypes.Error: return BitConverter.ToInt32(data, offset);
                case PropertyTypes.Float: return BitConverter.ToSingle(data, offset);
                case PropertyTypes.Double: return BitConverter.ToDouble(data, offset);
                case PropertyTypes.Currency:
                case PropertyTypes.Long64: return BitConverter.ToInt64(data, offset);
                case PropertyTypes.Boolean: return BitConverter.ToUInt16(data, offset) != 0;
                case PropertyTypes.AppTime:
                    double oa = BitConverter.ToDouble(data, offset);
                    return oa > -657435.0 && oa < 2958466.0 ? DateTime.FromOADate(oa) : (object)null;
                case PropertyTypes.SysTime:
                    long fileTime = BitConverter.ToInt64(data, offset);
                    return fileTime > 0 && fileTime < DateTime.MaxValue.ToFileTimeUtc() ? DateTime.FromFileTimeUtc(fileTime) : (object)null;
                default: return null;
            }
        }

        private static object ReadMultiValued(DirectoryEntryList entries, string name, ushort type, byte[] lengths, Encoding encoding)
        {
            int count = type == PropertyTypes.MultiBinary ? lengths.Length / 8 : lengths.Length / 4;
            var values = new List<object>();
            for (int n = 0; n < count; n++)
            {
                byte[] data = (entries[name + "-" + n.ToString("X8")] as CfbStream)?.Buffer ?? new byte[0];
                if (type == PropertyTypes.MultiUnicode) values.Add(Encoding.Unicode.GetString(data).TrimEnd('\0'));
                else if (type == PropertyTypes.MultiString8) values.Add(encoding.GetString(data).TrimEnd('\0'));
                else values.Add(data);
            }
            return type == PropertyTypes.MultiBinary ? (object)values.Cast<byte[]>().ToArray() : values.Cast<string>().ToArray();
        }

        private static Encoding CodePageEncoding(PropertyBag bag)
        {
            foreach (ushort id in new ushort[] { 0x3FFD, 0x3FDE })
            {
                int codePage = bag.GetInt(id);
                if (codePage > 0)
                {
                    try { return Encoding.GetEncoding(codePage); } catch (ArgumentException) { } catch (NotSupportedException) { }
                }
            }
            return Encoding.GetEncoding(1252);
        }

        // ---- writing ----

        internal static CompoundFile Write(Message message)
        {
            var names = new List<NamedKey>();
            CollectNames(message, names);
            var file = new CompoundFile();
            WriteMessage(message, file.Root.DirectoryEntries, true, names);
            file.Root.DirectoryEntries.Add(WriteNameMap(names));
            return file;
        }

        private static void CollectNames(Message message, List<NamedKey> names)
        {
            void Add(PropertyBag bag)
            {
                foreach (var key in bag.Named.Keys)
                    if (!names.Contains(key)) names.Add(key);
            }
            Add(message.Properties);
            foreach (var r in message.Recipients) Add(r.Properties);
            foreach (var a in message.Attachments)
            {
                Add(a.Properties);
                if (a.EmbeddedMessage != null) CollectNames(a.EmbeddedMessage, names);
            }
        }

        private static void WriteMessage(Message message, DirectoryEntryList target, bool topLevel, List<NamedKey> names)
        {
            message.SyncBeforeWrite();
            var header = new byte[topLevel ? 32 : 24];
            BitConverter.GetBytes(message.Recipients.Count).CopyTo(header, 8);
            BitConverter.GetBytes(message.Attachments.Count).CopyTo(header, 12);
            BitConverter.GetBytes(message.Recipients.Count).CopyTo(header, 16);
            BitConverter.GetBytes(message.Attachments.Count).CopyTo(header, 20);
            WriteProperties(message.Properties, target, header, names, null);

            bool meeting = IsMeetingClass(message.MessageClass);
            for (int i = 0; i < message.Recipients.Count; i++)
            {
                var recipient = message.Recipients[i];
                recipient.Properties.SetInt(0x0C15, recipient.MapiType());
                var storage = new Storage { Name = RecipientPrefix + i.ToString("X8") };
                WriteProperties(recipient.Properties, storage.DirectoryEntries, new byte[8], names, null);
                target.Add(storage);
            }
            for (int i = 0; i < message.Attachments.Count; i++)
            {
                var attachment = message.Attachments[i];
                var storage = new Storage { Name = AttachmentPrefix + i.ToString("X8") };
                Storage objectStorage = null;
                if (attachment.EmbeddedMessage != null)
                {
                    objectStorage = new Storage { Name = SubstgPrefix + "3701000D" };
                    WriteMessage(attachment.EmbeddedMessage, objectStorage.DirectoryEntries, false, names);
                }
                else if (attachment.DataObjectStorage != null)
                {
                    objectStorage = new Storage { Name = SubstgPrefix + "3701000D" };
                    objectStorage.DirectoryEntries.AddRange(attachment.DataObjectStorage.DirectoryEntries);
                }
                WriteProperties(attachment.Properties, storage.DirectoryEntries, new byte[8], names, objectStorage);
                target.Add(storage);
            }
        }

        private static void WriteProperties(PropertyBag bag, DirectoryEntryList target, byte[] header, List<NamedKey> names, Storage objectStorage)
        {
            var props = new MemoryStream();
            props.Write(header, 0, header.Length);
            var all = bag.Tagged.Select(p => (Id: p.Key, Value: p.Value))
                .Concat(bag.Named.Select(p => (Id: (ushort)(0x8000 + names.IndexOf(p.Key)), Value: p.Value)));
            foreach (var (id, property) in all)
            {
                ushort type = property.Type == PropertyTypes.String8 ? PropertyTypes.Unicode
                    : property.Type == PropertyTypes.MultiString8 ? PropertyTypes.MultiUnicode : property.Type;
                var value = new byte[8];
                if (PropertyTypes.IsFixed(type))
                {
                    WriteFixed(type, property.Value, value);
                }
                else
                {
                    byte[] data;
                    switch (type)
                    {
                        case PropertyTypes.Unicode: data = Encoding.Unicode.GetBytes((string)property.Value + "\0"); break;
                        case PropertyTypes.Binary: data = (byte[])property.Value; break;
                        case PropertyTypes.Clsid: data = ((Guid)property.Value).ToByteArray(); break;
                        case PropertyTypes.MultiUnicode:
                            var strings = (string[])property.Value;
                            var lengths = new MemoryStream();
                            for (int n = 0; n < strings.Length; n++)
                            {
                                byte[] item = Encoding.Unicode.GetBytes(strings[n] + "\0");
                                lengths.Write(BitConverter.GetBytes(item.Length), 0, 4);
                                target.Add(new CfbStream(Name(id, type) + "-" + n.ToString("X8"), item));
                            }
                            data = lengths.ToArray();
                            break;
                        default: continue;
                    }
                    BitConverter.GetBytes(data.Length).CopyTo(value, 0);
                    target.Add(new CfbStream(Name(id, type), data));
                }
                WriteEntry(props, id, type, value);
            }
            if (objectStorage != null)
            {
                var value = new byte[8];
                BitConverter.GetBytes(uint.MaxValue).CopyTo(value, 0);
                BitConverter.GetBytes(1).CopyTo(value, 4);
                WriteEntry(props, AttachDataId, PropertyTypes.Object, value);
                target.Add(objectStorage);
            }
            target.Insert(0, new CfbStream(PropertiesStream, props.ToArray()));
        }

        private static void WriteEntry(MemoryStream props, ushort id, ushort type, byte[] value)
        {
            props.Write(BitConverter.GetBytes((uint)id << 16 | type), 0, 4);
            props.Write(BitConverter.GetBytes(6), 0, 4);
            props.Write(value, 0, 8);
        }

        private static void WriteFixed(ushort type, object value, byte[] target)
        {
            byte[] bytes;
            switch (type)
            {
                case PropertyTypes.Short: bytes = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                case PropertyTypes.Long:
                case PropertyTypes.Error: bytes = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                case PropertyTypes.Float: bytes = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                case PropertyTypes.Double: bytes = BitConverter.GetBytes(Convert.ToDouble(value)); break;
                case PropertyTypes.Currency:
                case PropertyTypes.Long64: bytes = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                case PropertyTypes.Boolean: bytes = BitConverter.GetBytes((ushort)(Convert.ToBoolean(value) ? 1 : 0)); break;
                case PropertyTypes.AppTime: bytes = BitConverter.GetBytes(((DateTime)value).ToOADate()); break;
                case PropertyTypes.SysTime: bytes = BitConverter.GetBytes(((DateTime)value).ToFileTimeUtc()); break;
                default: return;
            }
            bytes.CopyTo(target, 0);
        }

        private static string Name(ushort id, ushort type) => SubstgPrefix + id.ToString("X4") + type.ToString("X4");

        private static Storage WriteNameMap(List<NamedKey> names)
        {
            var guids = new List<Guid>();
            var entries = new MemoryStream();
            var strings = new MemoryStream();
            for (int i = 0; i < names.Count; i++)
            {
                var key = names[i];
                int guidIndex;
                if (key.Set == PropertySets.Mapi) guidIndex = 1;
                else if (key.Set == PropertySets.PublicStrings) guidIndex = 2;
                else
                {
                    if (!guids.Contains(key.Set)) guids.Add(key.Set);
                    guidIndex = guids.IndexOf(key.Set) + 3;
                }
                uint idOrOffset = key.Id;
                int kind = 0;
                if (key.Name != null)
                {
                    kind = 1;
                    idOrOffset = (uint)strings.Length;
                    byte[] name = Encoding.Unicode.GetBytes(key.Name);
                    strings.Write(BitConverter.GetBytes(name.Length), 0, 4);
                    strings.Write(name, 0, name.Length);
                    while (strings.Length % 4 != 0) strings.WriteByte(0);
                }
                entries.Write(BitConverter.GetBytes(idOrOffset), 0, 4);
                entries.Write(BitConverter.GetBytes((ushort)(guidIndex << 1 | kind)), 0, 2);
                entries.Write(BitConverter.GetBytes((ushort)i), 0, 2);
            }
            var storage = new Storage { Name = NameIdStorage };
            storage.DirectoryEntries.Add(new CfbStream(SubstgPrefix + "00020102", guids.SelectMany(g => g.ToByteArray()).ToArray()));
            storage.DirectoryEntries.Add(new CfbStream(SubstgPrefix + "00030102", entries.ToArray()));
            storage.DirectoryEntries.Add(new CfbStream(SubstgPrefix + "00040102", strings.ToArray()));
            return storage;
        }
    }

    /// <summary>The compressed RTF of PR_RTF_COMPRESSED (MS-OXRTFCP).</summary>
    internal static class CompressedRtf
    {
        private const uint Compressed = 0x75465A4C;   // "LZFu"
        private const uint Uncompressed = 0x414C454D; // "MELA"
        private const string Prefix = "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx";

        public static byte[] Decompress(byte[] data)
        {
            if (data == null || data.Length < 16) return null;
            int compSize = BitConverter.ToInt32(data, 0);
            int rawSize = BitConverter.ToInt32(data, 4);
            uint kind = BitConverter.ToUInt32(data, 8);
            if (kind == Uncompressed)
                return data.Skip(16).Take(Math.Min(rawSize, data.Length - 16)).ToArray();
            if (kind != Compressed) return null;

            var dictionary = new byte[4096];
            byte[] prefix = Encoding.ASCII.GetBytes(Prefix);
            Array.Copy(prefix, dictionary, prefix.Length);
            int write = prefix.Length;
            var output = new MemoryStream(rawSize);
            int end = Math.Min(data.Length, compSize + 4);
            int pos = 16;
            while (pos < end)
            {
                int control = data[pos++];
                for (int bit = 0; bit < 8 && pos < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        byte b = data[pos++];
                        output.WriteByte(b);
                        dictionary[write] = b;
                        write = (write + 1) % 4096;
                    }
                    else
                    {
                        if (pos + 1 >= end + 1) return output.ToArray();
                        int reference = (data[pos] << 8) | data[pos + 1];
                        pos += 2;
                        int offset = reference >> 4;
                        int length = (reference & 0x0F) + 2;
                        if (offset == write) return output.ToArray();
                        for (int n = 0; n < length; n++)
                        {
                            byte b = dictionary[(offset + n) % 4096];
                            output.WriteByte(b);
                            dictionary[write] = b;
                            write = (write + 1) % 4096;
                        }
                    }
                }
            }
            return output.ToArray();
        }

        /// <summary>Wraps RTF in the uncompressed form of the format.</summary>
        public static byte[] Wrap(byte[] rtf)
        {
            var output = new byte[16 + rtf.Length];
            BitConverter.GetBytes(rtf.Length + 12).CopyTo(output, 0);
            BitConverter.GetBytes(rtf.Length).CopyTo(output, 4);
            BitConverter.GetBytes(Uncompressed).CopyTo(output, 8);
            rtf.CopyTo(output, 16);
            return output;
        }
    }
}
