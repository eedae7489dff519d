// Stand-in for Aspose.Email's MailMessage, EmlLoadOptions and License: a message is parsed by
// MimeKit and exposes the members the callers read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Mime;

namespace Aspose.Email
{
    /// <summary>A licence stream is not accepted (AsposeStandIn.LicenseRefusal).</summary>
    public class License
    {
        public void SetLicense(Stream licenseStream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public class LoadOptions
    {
    }

    public class EmlLoadOptions : LoadOptions
    {
        /// <summary>TNEF (winmail.dat) parts stay attachments; the stand-in never merges them.</summary>
        public bool PreserveTnefAttachments { get; set; }
    }

    public partial class MailMessage : IDisposable
    {
        private MailMessage(MimeKit.MimeMessage message)
        {
            MessageId = message.MessageId;
            ReplyToList = message.ReplyTo.Mailboxes.Select(m => m.ToString()).ToList();
            Headers = new HeaderCollection();
            foreach (var header in message.Headers)
            {
                Headers.Add(header.Field, header.Value);
            }
        }

        public string MessageId { get; }

        public IList<string> ReplyToList { get; }

        public HeaderCollection Headers { get; }

        /// <summary>Parses an RFC 822/MIME message; throws when the stream holds none.</summary>
        public static MailMessage Load(Stream stream, LoadOptions options)
        {
            var message = MimeKit.MimeMessage.Load(options is EmlxLoadOptions ? SkipEmlxByteCount(stream) : stream);
            return new MailMessage(message) { _message = message };
        }

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Email.Mime
{
    public partial class HeaderCollection : System.Collections.Specialized.NameValueCollection
    {
    }
}
