// Part of the stand-in for Aspose.Email.Mapi (paid, not served): the Outlook .msg reader behind
// MapiMessage.Load (MS-OXMSG over the compound file, read by the served OpenMcdf package): the
// property stream and substorage streams of the message, its recipients and attachments, embedded
// messages and OLE objects, and the named-property map; plus the compressed-RTF (MS-OXRTFCP)
// decompression of PR_RTF_COMPRESSED.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using OpenMcdf;

namespace Aspose.Email.Mapi
{
    internal static class MsgReading
    {
        private const string Substg = "__substg1.0_";
        private static readonly Guid PsMapi = new Guid("00020328-0000-0000-C000-000000000046");
        private static readonly Guid PsPublicStrings = new Guid("00020329-0000-0000-C000-000000000046");

        internal struct NameEntry
        {
            public string NameId;
            public Guid Set;
        }

        public static Dictionary<int, NameEntry> ReadNameMap(OpenMcdf.Storage root)
        {
            var map = new Dictionary<int, NameEntry>();
            if (!root.TryOpenStorage("__nameid_version1.0", out OpenMcdf.Storage nameId)) return map;
            byte[] guids = ReadStream(nameId, Substg + "00020102") ?? new byte[0];
            byte[] entries = ReadStream(nameId, Substg + "00030102") ?? new byte[0];
            byte[] strings = ReadStream(nameId, Substg + "00040102") ?? new byte[0];
            for (int i = 0; i + 8 <= entries.Length; i += 8)
            {
                uint idOrOffset = BitConverter.ToUInt32(entries, i);
                ushort kindAndGuid = BitConverter.ToUInt16(entries, i + 4);
                ushort index = BitConverter.ToUInt16(entries, i + 6);
                int guidIndex = kindAndGuid >> 1;
                Guid set = guidIndex == 1 ? PsMapi : guidIndex == 2 ? PsPublicStrings
                    : (guidIndex - 3) * 16 + 16 <= guids.Length ? new Guid(guids.Skip((guidIndex - 3) * 16).Take(16).ToArray()) : Guid.Empty;
                string name;
                if ((kindAndGuid & 1) == 0)
                {
                    name = idOrOffset.ToString("X4");
                }
                else
                {
                    if (idOrOffset + 4 > strings.Length) continue;
                    int length = BitConverter.ToInt32(strings, (int)idOrOffset);
                    name = Encoding.Unicode.GetString(strings, (int)idOrOffset + 4, Math.Min(length, strings.Length - (int)idOrOffset - 4));
                }
                map[0x8000 + index] = new NameEntry { NameId = name, Set = set };
            }
            return map;
        }

        public static MapiMessage ReadMessage(OpenMcdf.Storage storage, int headerSize, Dictionary<int, NameEntry> names)
        {
            var message = new MapiMessage();
            message.Properties.Clear();
            ReadProperties(storage, headerSize, message, names, message.NamedProperties);
            var entries = storage.EnumerateEntries().ToList();
            foreach (var entry in entries.Where(e => e.Type == EntryType.Storage && e.Name.StartsWith("__recip_version1.0_#", StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.Name))
            {
                var recipient = new MapiRecipient();
                ReadProperties(storage.OpenStorage(entry.Name), 8, recipient, names, null);
                message.Recipients.Add(recipient);
            }
            int position = 0;
            foreach (var entry in entries.Where(e => e.Type == EntryType.Storage && e.Name.StartsWith("__attach_version1.0_#", StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.Name))
            {
                var attachmentStorage = storage.OpenStorage(entry.Name);
                var attachment = new MapiAttachment();
                ReadProperties(attachmentStorage, 8, attachment, names, null);
                attachment.ItemId = attachment.Properties.TryGetValue(0x0FF90102, out var key) ? BitConverter.ToString(key.Data).Replace("-", "") : position.ToString(CultureInfo.InvariantCulture);
                if (attachmentStorage.TryOpenStorage(Substg + "3701000D", out OpenMcdf.Storage data))
                {
                    bool isMessage = attachment.Properties.TryGetValue(MapiPropertyTag.PR_ATTACH_METHOD, out var method) && method.GetInt32() == 5;
                    if (isMessage)
                        attachment.Content = ReadMessage(data, 24, names);
                    attachment.ObjectData = new MapiAttachmentObjectData(CopyToCompoundFile(data), isMessage);
                }
                message.Attachments.Add(attachment);
                position++;
            }
            return message;
        }

        private static void ReadProperties(OpenMcdf.Storage storage, int headerSize, MapiPropertyContainer target, Dictionary<int, NameEntry> names, MapiPropertyCollection named)
        {
            void Add(long tag, byte[] data, List<string> multiValues)
            {
                int id = (int)(tag >> 16);
                if (named != null && id >= 0x8000 && names.TryGetValue(id, out var name))
                    named[tag] = new MapiNamedProperty(tag, name.NameId, name.Set, data) { MVEntries = multiValues };
                else
                    target.SetProperty(new MapiProperty(tag, data));
            }

            byte[] props = ReadStream(storage, "__properties_version1.0") ?? new byte[0];
            for (int i = headerSize; i + 16 <= props.Length; i += 16)
            {
                uint tag = BitConverter.ToUInt32(props, i);
                int type = (int)(tag & 0xFFFF);
                if (type == 0x0002 || type == 0x0003 || type == 0x0004 || type == 0x0005 || type == 0x0006 || type == 0x0007
                    || type == 0x000A || type == 0x000B || type == 0x0014 || type == 0x0040)
                    Add(tag, props.Skip(i + 8).Take(8).ToArray(), null);
            }
            foreach (var entry in storage.EnumerateEntries().Where(e => e.Type == EntryType.Stream && e.Name.Length == Substg.Length + 8 && e.Name.StartsWith(Substg, StringComparison.OrdinalIgnoreCase)))
            {
                if (!uint.TryParse(entry.Name.Substring(Substg.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint tag)) continue;
                byte[] data = ReadStream(storage, entry.Name);
                List<string> values = null;
                int type = (int)(tag & 0xFFFF);
                // Only string lists are split into their per-value streams. A multi-valued binary
                // property keeps its raw length stream here, while Aspose.Email reads its values.
                if (type == 0x101F || type == 0x101E)
                {
                    values = new List<string>();
                    for (int n = 0; n < data.Length / 4; n++)
                    {
                        byte[] item = ReadStream(storage, entry.Name + "-" + n.ToString("X8")) ?? new byte[0];
                        values.Add((type == 0x101F ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(item).TrimEnd('\0'));
                    }
                }
                else if (type == 0x001F || type == 0x001E)
                {
                    int terminator = type == 0x001F ? 2 : 1;
                    if (data.Length >= terminator && data.Skip(data.Length - terminator).All(b => b == 0))
                        data = data.Take(data.Length - terminator).ToArray();
                }
                Add(tag, data, values);
            }
        }

        private static byte[] ReadStream(OpenMcdf.Storage storage, string name)
        {
            if (!storage.TryOpenStream(name, out CfbStream stream)) return null;
            using (stream)
            using (var output = new MemoryStream())
            {
                stream.CopyTo(output);
                return output.ToArray();
            }
        }

        private static byte[] CopyToCompoundFile(OpenMcdf.Storage source)
        {
            using (var output = new MemoryStream())
            {
                using (var root = RootStorage.Create(output, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
                {
                    source.CopyTo(root);
                }
                return output.ToArray();
            }
        }
    }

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
            if (kind == Uncompressed) return data.Skip(16).Take(Math.Min(rawSize, data.Length - 16)).ToArray();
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
                        if (pos + 1 >= end) return output.ToArray();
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
