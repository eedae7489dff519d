// Stand-in for Aspose.Email (added for 044 Production.Imaging): loading a message from a file,
// its date and the time zone offset it is shown in, and saving it as MHTML: an HTML page with the
// header block (From, Sent, To, Cc, Subject) and the body, the CSS styles of the options in its
// head. The sent time is shown in the message's time zone offset.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Aspose.Email
{
    public partial class MailMessage
    {
        private MimeKit.MimeMessage _message;
        private TimeSpan? _timeZoneOffset;

        public static MailMessage Load(string fileName)
        {
            var message = MimeKit.MimeMessage.Load(fileName);
            return new MailMessage(message) { _message = message };
        }

        /// <summary>The date the message was sent, in UTC.</summary>
        public DateTime Date => DateTime.SpecifyKind(_message.Date.UtcDateTime, DateTimeKind.Utc);

        /// <summary>The offset the dates are shown in; the sender's offset until it is set.</summary>
        public TimeSpan TimeZoneOffset
        {
            get => _timeZoneOffset ?? _message.Date.Offset;
            set => _timeZoneOffset = value;
        }

        public void Save(Stream stream, MhtSaveOptions options)
        {
            string Enc(string s) => WebUtility.HtmlEncode(s ?? string.Empty);
            var sent = new DateTimeOffset(Date).ToOffset(TimeZoneOffset);
            var html = new StringBuilder();
            html.Append("<html><head>").Append(options?.CssStyles ?? string.Empty).Append("</head><body>");
            html.Append("<div>From: ").Append(Enc(_message.From.ToString())).Append("<br/>");
            html.Append("Sent: ").Append(Enc(sent.ToString("dddd, MMMM d, yyyy h:mm tt", CultureInfo.InvariantCulture))).Append("<br/>");
            html.Append("To: ").Append(Enc(_message.To.ToString())).Append("<br/>");
            if (_message.Cc.Count > 0) html.Append("Cc: ").Append(Enc(_message.Cc.ToString())).Append("<br/>");
            html.Append("Subject: ").Append(Enc(_message.Subject)).Append("</div><hr/>");
            if (_message.HtmlBody != null)
                html.Append(_message.HtmlBody);
            else
                html.Append(string.Join("<br/>", (_message.TextBody ?? string.Empty).Replace("\r\n", "\n").Split('\n').Select(Enc)));
            html.Append("</body></html>");
            var bytes = Encoding.UTF8.GetBytes(html.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class MhtSaveOptions
    {
        public string CssStyles { get; set; } = "<style type=\"text/css\">body {font-family: Arial;}</style>";

        /// <summary>A new set of the default MHTML options.</summary>
        public static MhtSaveOptions DefaultMhtml => new MhtSaveOptions();
    }

}
