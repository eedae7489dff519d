// Stand-in for Independentsoft.Msg's Message: opens an Outlook .msg (OLE compound file with MAPI
// property streams) through MsgReader; a stream that is no Outlook item is refused.
using System;
using System.IO;

namespace Independentsoft.Msg
{
    public partial class Message
    {
        public Message(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            var message = new MsgReader.Outlook.Storage.Message(stream);
            // A compound file without an Outlook message class (e.g. a Word .doc) is no .msg.
            if (message.Type == MsgReader.Outlook.MessageType.Unknown && string.IsNullOrEmpty(message.Subject) && message.Sender == null)
            {
                throw new FormatException("The stream holds no Outlook message.");
            }
            Subject = message.Subject;
            Read(stream, start);
        }

        public string Subject { get; set; }
    }
}
