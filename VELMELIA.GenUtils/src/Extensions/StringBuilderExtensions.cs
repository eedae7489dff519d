/*
 * Trims whitespace, or a given character, from a StringBuilder in place and returns the same
 * instance so that calls can be chained. Null or empty builders are returned as they are. Trim
 * runs TrimStart and then TrimEnd.
 */
using System.Text;

namespace VELMELIA.GenUtils.Extensions
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder Trim(this StringBuilder sb) => sb.TrimStart().TrimEnd();

        public static StringBuilder TrimEnd(this StringBuilder sb)
        {
            if (sb == null || sb.Length == 0) return sb;
            int i = sb.Length - 1;
            // Walks back over whitespace; i stops at the last kept character, or -1 when
            // everything is whitespace, and setting Length to i+1 cuts the tail, e.g. "ab  " gives
            // i=1 and Length 2.
            for (; i >= 0 && char.IsWhiteSpace(sb[i]); i--) ;
            if (i < sb.Length - 1)
                sb.Length = i + 1;
            return sb;
        }

        public static StringBuilder TrimEnd(this StringBuilder sb, char toBeTrimmed)
        {
            if (sb == null || sb.Length == 0) return sb;
            int i = sb.Length - 1;
            for (; i >= 0 && sb[i].Equals(toBeTrimmed); i--) ;
            if (i < sb.Length - 1)
                sb.Length = i + 1;
            return sb;
        }

        public static StringBuilder TrimStart(this StringBuilder sb)
        {
            if (sb == null || sb.Length == 0) return sb;
            int i = sb.Length - 1;
            int j = 0;
            
            // j counts the leading whitespace, so a single Remove call drops all of it at once.
            for (; j <= i && char.IsWhiteSpace(sb[j]); j++) ;
            if (j > 0)
                sb.Remove(0, j);
            return sb;
        }
    }
}
