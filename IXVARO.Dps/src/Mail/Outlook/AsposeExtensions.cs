/*
 * Extension methods report whether a MapiMessage has a non-blank HTML, plain-text or RTF body, and
 * turn any exception thrown while reading that body into a false result.
 */
using Aspose.Email.Mapi;

namespace IXVARO.Dps.Mail.Outlook
{
    internal static class AsposeExtensions
    {
        public static bool HasHtml(this MapiMessage message)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(message.BodyHtml);
            }
            catch
            {
                // A body that throws when read counts as absent, just like null, empty or
                // whitespace-only text.
                return false;
            }
        }

        public static bool HasPlainText(this MapiMessage message)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(message.Body);
            }
            catch
            {
                return false;
            }
        }

        public static bool HasRtf(this MapiMessage message)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(message.BodyRtf);
            }
            catch
            {
                return false;
            }
        }
    }
}
