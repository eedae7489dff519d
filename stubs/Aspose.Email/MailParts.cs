// Part of the stand-in for Aspose.Email (paid, not served), for the members the document processing
// engine (063) calls on a parsed e-mail: sender, recipients, subject, bodies, alternate views and
// attachments of a MailMessage, all read from the MimeKit message it was loaded from; and the load
// and conversion option classes those calls take.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email
{
    public class MailAddress
    {
        public MailAddress(string address, string displayName)
        {
            Address = address ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
        }

        public string Address { get; }

        public string DisplayName { get; }

        /// <summary>The part of the address before the '@'.</summary>
        public string User => Address.IndexOf('@') > 0 ? Address.Substring(0, Address.IndexOf('@')) : string.Empty;

        /// <summary>The part of the address after the '@'.</summary>
        public string Host => Address.IndexOf('@') > 0 ? Address.Substring(Address.IndexOf('@') + 1) : string.Empty;

        public override string ToString() => string.IsNullOrEmpty(DisplayName) ? Address : $"\"{DisplayName}\" <{Address}>";

        internal static MailAddress From(MailboxAddress mailbox) => mailbox == null ? null : new MailAddress(mailbox.Address, mailbox.Name);
    }

    public class MailAddressCollection : List<MailAddress>
    {
        internal static MailAddressCollection From(InternetAddressList list)
        {
            var result = new MailAddressCollection();
            if (list != null) result.AddRange(list.Mailboxes.Select(MailAddress.From));
            return result;
        }
    }

    /// <summary>A file attached to a message or an appointment.</summary>
    public class Attachment
    {
        private readonly byte[] _content;

        public Attachment(Stream contentStream, string name)
        {
            using (var copy = new MemoryStream())
            {
                contentStream.CopyTo(copy);
                _content = copy.ToArray();
            }
            Name = name;
            ContentType = new System.Net.Mime.ContentType("application/octet-stream");
            ContentDisposition = new System.Net.Mime.ContentDisposition("attachment");
        }

        public string Name { get; set; }

        /// <summary>The decoded content, as a new stream on each read (callers dispose it).</summary>
        public Stream ContentStream => new MemoryStream(_content, false);

        public System.Net.Mime.ContentType ContentType { get; set; }

        public System.Net.Mime.ContentDisposition ContentDisposition { get; set; }

        public string ContentId { get; set; }

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName))
            {
                ContentStream.Position = 0;
                ContentStream.CopyTo(file);
            }
        }

        internal static Attachment From(MimeEntity entity)
        {
            var content = new MemoryStream();
            string name;
            if (entity is MessagePart message)
            {
                message.Message.WriteTo(content);
                name = (message.ContentDisposition?.FileName ?? message.Message.Subject ?? "message") + (message.ContentDisposition?.FileName == null ? ".eml" : string.Empty);
            }
            else
            {
                var part = (MimePart)entity;
                part.Content?.DecodeTo(content);
                name = part.FileName;
            }
            content.Position = 0;
            return new Attachment(content, name)
            {
                ContentType = NetContentType(entity.ContentType),
                ContentDisposition = new System.Net.Mime.ContentDisposition(entity.ContentDisposition?.Disposition ?? "attachment"),
                ContentId = entity.ContentId,
            };
        }

        internal static System.Net.Mime.ContentType NetContentType(ContentType type)
        {
            var result = new System.Net.Mime.ContentType(type?.MimeType ?? "application/octet-stream");
            try
            {
                if (!string.IsNullOrEmpty(type?.Charset)) result.CharSet = type.Charset;
                if (!string.IsNullOrEmpty(type?.Name)) result.Name = type.Name;
            }
            catch (FormatException)
            {
            }
            return result;
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    /// <summary>One of a message's alternative bodies (text/plain, text/html, text/calendar, ...).</summary>
    public class AlternateView
    {
        public AlternateView(Stream contentStream, System.Net.Mime.ContentType contentType)
        {
            ContentStream = contentStream;
            ContentType = contentType;
        }

        public Stream ContentStream { get; }

        public System.Net.Mime.ContentType ContentType { get; }
    }

    public class AlternateViewCollection : List<AlternateView>
    {
    }

    /// <summary>Options for an Apple Mail .emlx file: the RFC 822 message follows a byte-count line.</summary>
    public class EmlxLoadOptions : LoadOptions
    {
    }

    public class MailConversionOptions
    {
        public bool PreserveEmbeddedMessageFormat { get; set; }
    }

    public partial class MailMessage
    {
        public MailMessage()
            : this(new MimeMessage())
        {
        }

        /// <summary>
        /// This and the address and body members below are read-only here; Aspose.Email lets
        /// callers set them.
        /// </summary>
        public string Subject => _message.Subject;

        public MailAddress From => MailAddress.From(_message.From.Mailboxes.FirstOrDefault());

        public MailAddress Sender => MailAddress.From(_message.Sender);

        public MailAddressCollection To => MailAddressCollection.From(_message.To);

        public MailAddressCollection CC => MailAddressCollection.From(_message.Cc);

        public MailAddressCollection Bcc => MailAddressCollection.From(_message.Bcc);

        public string Body => _message.TextBody;

        public string HtmlBody => _message.HtmlBody;

        public bool IsBodyHtml => _message.HtmlBody != null;

        public AttachmentCollection Attachments
        {
            get
            {
                // A new collection is built on each read, so adding to it leaves the message
                // unchanged, unlike Aspose.Email, whose collection is the message's own.
                var result = new AttachmentCollection();
                result.AddRange(_message.Attachments.Select(Attachment.From));
                return result;
            }
        }

        /// <summary>The text parts of the message's multipart/alternative bodies.</summary>
        public AlternateViewCollection AlternateViews
        {
            get
            {
                var result = new AlternateViewCollection();
                foreach (var alternative in _message.BodyParts.Count() > 0 ? Alternatives(_message.Body) : Enumerable.Empty<MimePart>())
                {
                    var content = new MemoryStream();
                    alternative.Content?.DecodeTo(content);
                    content.Position = 0;
                    result.Add(new AlternateView(content, Attachment.NetContentType(alternative.ContentType)));
                }
                return result;
            }
        }

        /// <summary>An S/MIME signed message (multipart/signed or pkcs7 signed-data).</summary>
        public bool IsSigned => _message.Body is MimeKit.Cryptography.MultipartSigned
            || (_message.Body is MimeKit.Cryptography.ApplicationPkcs7Mime signed && signed.SecureMimeType == MimeKit.Cryptography.SecureMimeType.SignedData);

        /// <summary>An S/MIME encrypted message (pkcs7 enveloped-data).</summary>
        public bool IsEncrypted => _message.Body is MimeKit.Cryptography.ApplicationPkcs7Mime encrypted && encrypted.SecureMimeType == MimeKit.Cryptography.SecureMimeType.EnvelopedData;

        /// <summary>The message with its signed content as body, the signature dropped.</summary>
        public MailMessage RemoveSignature()
        {
            MimeEntity content = _message.Body;
            if (_message.Body is MimeKit.Cryptography.MultipartSigned signed && signed.Count > 0)
            {
                content = signed[0];
            }
            else if (_message.Body is MimeKit.Cryptography.ApplicationPkcs7Mime pkcs7 && pkcs7.SecureMimeType == MimeKit.Cryptography.SecureMimeType.SignedData)
            {
                var data = new MemoryStream();
                pkcs7.Content.DecodeTo(data);
                var cms = new System.Security.Cryptography.Pkcs.SignedCms();
                cms.Decode(data.ToArray());
                content = MimeEntity.Load(new MemoryStream(cms.ContentInfo.Content));
            }
            var copy = new MimeMessage(_message.Headers.Where(h => h.Id != HeaderId.ContentType && h.Id != HeaderId.ContentTransferEncoding)) { Body = content };
            return new MailMessage(copy) { _message = copy };
        }

        /// <summary>Decrypting needs the recipient's private key, which this stand-in does not hold.</summary>
        public MailMessage Decrypt()
        {
            throw new NotSupportedException("The message is encrypted; no private key to decrypt it is held here.");
        }

        public static MailMessage Load(Stream stream)
        {
            return Load(stream, new EmlLoadOptions());
        }

        /// <summary>An .emlx file starts with a line giving the message's length in bytes.</summary>
        private static Stream SkipEmlxByteCount(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') line.Add((byte)b);
            if (!int.TryParse(System.Text.Encoding.ASCII.GetString(line.ToArray()).Trim(), out int length))
                throw new FormatException("The stream holds no .emlx message (byte count line expected).");
            var message = new byte[length];
            int read = 0, n;
            while (read < length && (n = stream.Read(message, read, length - read)) > 0) read += n;
            return new MemoryStream(message, 0, read);
        }

        private static IEnumerable<MimePart> Alternatives(MimeEntity entity)
        {
            if (entity is MultipartAlternative alternative)
                return alternative.OfType<MimePart>().Where(p => !p.IsAttachment);
            if (entity is Multipart multipart)
                return multipart.SelectMany(Alternatives);
            return Enumerable.Empty<MimePart>();
        }
    }
}

namespace Aspose.Email.Mime
{
    public partial class HeaderCollection
    {
        /// <summary>The header names.</summary>
        public new IEnumerable<string> Keys => AllKeys;

        /// <summary>True when a header of that name (case-insensitive) is present.</summary>
        public bool Contains(string name) => AllKeys.Any(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
    }
}
