// Part of the stand-in for Independentsoft.Msg (paid, not served): opening a .msg from a file and
// writing a Message out as a .msg (Save), through MsgFormat.cs over the compound-file stand-in.
using System;
using System.IO;
using Independentsoft.IO.StructuredStorage;
using Stream = System.IO.Stream;

namespace Independentsoft.Msg
{
    public partial class Message
    {
        /// <summary>A new, empty message.</summary>
        public Message()
        {
        }

        public Message(string filePath)
            : this(File.ReadAllBytes(filePath))
        {
        }

        private Message(byte[] data)
            : this(new MemoryStream(data, false))
        {
        }

        /// <summary>Reads every property, recipient and attachment of the .msg in
        /// <paramref name="stream"/> from <paramref name="start"/>.</summary>
        private void Read(Stream stream, long start)
        {
            if (!stream.CanSeek)
                throw new NotSupportedException("A .msg is read from a seekable stream.");
            stream.Position = start;
            var file = new CompoundFile(stream);
            var names = MsgFormat.ReadNameMap(file.Root.DirectoryEntries);
            MsgFormat.ReadMessage(this, file.Root.DirectoryEntries, 32, names);
        }

        /// <summary>Writes the message as a .msg file.</summary>
        public void Save(Stream stream)
        {
            byte[] bytes = MsgFormat.Write(this).GetBytes();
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

        internal void SyncBeforeWrite()
        {
            Properties.SetString(0x0037, Subject);
        }
    }
}
