// Part of the stand-in for Aspose.Email.Storage.Pst (paid, not served), for the members the
// document processing engine (063) calls: opening a store from a stream (copied to a temporary file,
// as the stand-in's stores live in files), extracting a message by its entry id bytes or its
// MessageInfo, a message's entry id and display-to text, and the store's properties.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public partial class PersonalStorage
    {
        public static PersonalStorage FromStream(Stream stream)
        {
            return FromStream(stream, true);
        }

        public static PersonalStorage FromStream(Stream stream, bool readOnly)
        {
            string path = Path.Combine(Path.GetTempPath(), "pst-" + Guid.NewGuid().ToString("N") + ".pst");
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return FromFile(path);
        }

        /// <summary>The message whose entry id (the bytes of its EntryIdString) is given.</summary>
        public MapiMessage ExtractMessage(byte[] entryId)
        {
            return ExtractMessage(Encoding.UTF8.GetString(entryId));
        }

        public MapiMessage ExtractMessage(MessageInfo messageInfo)
        {
            return ExtractMessage(messageInfo.EntryIdString);
        }
    }

    public partial class MessageInfo
    {
        /// <summary>The entry id's bytes (of EntryIdString).</summary>
        public byte[] EntryId => Encoding.UTF8.GetBytes(EntryIdString);

        public string DisplayTo => Message.DisplayTo;
    }

    public partial class StoreInfo
    {
        /// <summary>The store's properties: its display name (PR_DISPLAY_NAME).</summary>
        public MapiPropertyCollection Properties
        {
            get
            {
                var properties = new MapiPropertyCollection();
                properties[MapiPropertyTag.PR_DISPLAY_NAME_W] = new MapiProperty(MapiPropertyTag.PR_DISPLAY_NAME_W, Encoding.Unicode.GetBytes(DisplayName ?? string.Empty));
                return properties;
            }
        }
    }
}
