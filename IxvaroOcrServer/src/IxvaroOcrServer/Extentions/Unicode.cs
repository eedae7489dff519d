using System.Linq;
using System.Text;

namespace IxvaroOcrServer.Extentions
{
    public static class Unicode
    {
        /// <summary>
        /// True when the text holds a character outside 7-bit ASCII.
        /// </summary>
        public static bool IsUnicodeStr(string text)
        {
            return text != null && text.Any(c => c > 127);
        }

        /// <summary>
        /// The UTF-8 bytes of the text, one character per byte. ASCII text comes back unchanged,
        /// so with unicodeOnly set such text is returned without encoding.
        /// </summary>
        public static string EncodeUTF8(string text, bool unicodeOnly = false)
        {
            if (text == null || (unicodeOnly && !IsUnicodeStr(text)))
            {
                return text;
            }
            return new string(Encoding.UTF8.GetBytes(text).Select(b => (char)b).ToArray());
        }
    }
}
