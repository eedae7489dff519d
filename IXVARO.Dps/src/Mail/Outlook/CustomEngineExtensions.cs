/*
 * Extension checks on an Email that report whether its HTML, plain-text or RTF body has content,
 * returning false instead of throwing if reading the property fails.
 */
namespace IXVARO.Dps.Mail.Outlook
{
    using System.Linq;
    using PstMsgProcessor.Output;

    internal static class CustomEngineExtensions
    {
        public static bool HasHtml(this Email email)
        {
            try
            {
                // A body holding only whitespace counts as no HTML.
                return !string.IsNullOrWhiteSpace(email.HtmlContent);
            }
            catch
            {
                return false;
            }
        }
        
        public static bool HasPlainText(this Email email)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(email.Content);
            }
            catch
            {
                return false;
            }
        }
        
        public static bool HasRtf(this Email email)
        {
            try
            {
                // RTF content counts only when it is non-null and has at least one element.
                return email.RtfContent != null && email.RtfContent.Any();
            }
            catch
            {
                return false;
            }
        }
    }
}
