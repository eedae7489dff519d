/*
 * Recognises MIME mail by loading it with Aspose.Email and weighing evidence in steps. A Reply-To
 * address or a non-blank Message-ID is enough on its own; otherwise at least three of the listed
 * headers must be present. The static constructor registers the Aspose license from an embedded
 * resource once, before the type is first used. From counts only when its value does not match the
 * "Saved by ... Internet Explorer" pattern, and any exception during loading gives false.
 */
using VELMELIA.GenUtils.Windows;
using Aspose.Email;
using Aspose.Email.Mime;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVARO.FileIdentification.Verifiers
{
    using System.Reflection;

    public class MimeVerifier : IFileTypeVerifier
    {
        private const int RequiredHeaders = 3;

        /// <summary>
        /// An exception thrown here surfaces as a TypeInitializationException on every later use of
        /// this type.
        /// </summary>
        static MimeVerifier()
        {
            using (var s = GetAsposeLicenseStream())
            {
                new License().SetLicense(s);
            }
        }

        /// <summary>
        /// The headers are checked in this order, and the loop stops as soon as three qualify.
        /// </summary>
        private readonly string[] _qualifyingHeaders = { "To", "From", "Subject", "Cc", "Bcc", "Mime-Version", "Sent" };

        public FileCategory AssociatedCategory => FileCategory.MailFileMime;

        public bool Verify(string filename, byte[] buffer = null)
        {
            try
            {
                using (var stream = filename.OpenRead(buffer))
                {
                    var msgLoadOptions = new EmlLoadOptions
                        {
                            // As described here: http://www.aspose.com/docs/display/emailnet/Aspose.Email.Saver.EmlSaveOptions.PreserveTnefAttachments+Property
                            // We want to keep winmail.dat as attachments instead of merging them into our mail.
                            // We don't want to change the messages.
                            PreserveTnefAttachments = true
                        };
                    using (var message = MailMessage.Load(stream, msgLoadOptions))
                    {
                        if (message == null)
                            return false;

                        if (message.ReplyToList.Any())
                            return true;

                        if (!string.IsNullOrWhiteSpace(message.MessageId))
                            return true;

                        // Example: with To, From and Subject present and a normal From, valid
                        // reaches 3 at Subject and the loop breaks. With only To and Subject, it
                        // ends at 2 and the method returns false.
                        var valid = 0;
                        foreach (var header in _qualifyingHeaders)
                        {
                            if (IsValidHeader(header, message))
                                valid++;
                            if (valid >= RequiredHeaders)
                                break;
                        }
                        return valid >= RequiredHeaders;
                    }
                }
            }
            catch {}
            // Also reached when opening or loading throws, because the empty catch treats every
            // failure as not MIME.
            return false;
        }

        private static Stream GetAsposeLicenseStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("IXVARO.FileIdentification.Properties.Aspose.Total.NET.lic");
        }

        private bool IsValidHeader(string headerName, MailMessage message)
        {

            // Presence is tested by name, ignoring case, so a header with an empty value still
            // counts, except From, whose value is tested below.
            bool validHeader = message.Headers.AllKeys.Contains(headerName, System.StringComparer.OrdinalIgnoreCase);

            if (validHeader && headerName.Equals("From", System.StringComparison.OrdinalIgnoreCase))
            {
                string headername = message.Headers.AllKeys.FirstOrDefault(s => s.Equals("From", System.StringComparison.OrdinalIgnoreCase));
                validHeader = ValidateFromField(message.Headers[headername]);
            }

            return validHeader;
        }

        private bool ValidateFromField(string fromHeaderValue)
        {
           // A From value such as "Saved by Windows Internet Explorer 8" matches, since [0-99]
           // matches one digit from 0 to 9. A match anywhere in the value stops From from
           // counting.
           Regex exp = new Regex("(Saved by* )+((Windows* )|(Microsoft* ))*(Internet Explorer* )+([0-99]+)", RegexOptions.IgnoreCase);
              
            return !exp.IsMatch(fromHeaderValue); 
        }
       
    }
}
