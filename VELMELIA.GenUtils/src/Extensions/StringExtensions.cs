using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VELMELIA.GenUtils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Base64 of the UTF-8 bytes of the text.
        /// </summary>
        public static string Base64Encode(this string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? string.Empty));

        /// <summary>
        /// Bytes of a hex text such as "0A1b"; an odd length or a non-hex digit throws.
        /// </summary>
        public static byte[] HexStringToBytes(this string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }

            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hex string needs an even number of digits.");
            }

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }

        /// <summary>
        /// True when every character is printable ASCII (space to '~'); null counts as false.
        /// </summary>
        public static bool IsStandardASCII(this string s) => s != null && s.All(c => c >= ' ' && c <= '~');

        /// <summary>
        /// Drops control characters other than tab, carriage return and line feed.
        /// </summary>
        public static string RemoveUnprintableChars(this string s)
            => s == null ? null : new string(s.Where(c => !char.IsControl(c) || c == '\t' || c == '\r' || c == '\n').ToArray());

        /// <summary>
        /// The number in the text, or 0 when it is null, blank or not a whole number.
        /// </summary>
        public static int ToIntOrDefault(this string s, int defaultValue = 0)
            => int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        /// <summary>
        /// Strips one pair of enclosing angle brackets, as around a message id or an address.
        /// </summary>
        public static string TrimBrackets(this string s)
        {
            if (s == null)
            {
                return null;
            }

            var trimmed = s.Trim();
            return trimmed.Length >= 2 && trimmed[0] == '<' && trimmed[trimmed.Length - 1] == '>'
                ? trimmed.Substring(1, trimmed.Length - 2)
                : trimmed;
        }

        /// <summary>
        /// The text between two copies of wrapper; null is wrapped as an empty text.
        /// </summary>
        public static string WrapString(this string s, string wrapper) => wrapper + s + wrapper;

        /// <summary>
        /// The first length characters, or the whole text when it is shorter.
        /// </summary>
        public static string Left(this string s, int length) => s == null || s.Length <= length ? s : s.Substring(0, length);

        /// <summary>
        /// Every run of white space made one space, and the ends trimmed.
        /// </summary>
        public static string ConsolidateWhitespace(this string s)
            => s == null ? null : System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();

        /// <summary>
        /// A connection string with its password value masked, for logging.
        /// </summary>
        public static string RemovePassword(this string connectionString)
            => connectionString == null ? null : Regex.Replace(connectionString, @"((?:Password|Pwd)\s*=\s*)(""[^""]*""|'[^']*'|[^;]*)", "$1********", RegexOptions.IgnoreCase);

        /// <summary>
        /// Replaces every occurrence of oldValue, compared the way comparison says.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
                return text;
            var result = new StringBuilder();
            int start = 0, index;
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(text, start, text.Length - start).ToString();
        }
    }
}
