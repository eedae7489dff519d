using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;

namespace PriviDor.QuaroVik.ExtensionLibrary;

public static class StringEx
{
    /// <summary>
    /// Binary units, each step 1024: 1536 bytes gives 1.5 KB, 1048576 gives 1 MB. Values of a
    /// terabyte or more stay in GB, such as 2048 GB.
    /// </summary>
    public static string FormatFileSize(this long sizeInBytes)
    {
        if (sizeInBytes < 1024) return $"{sizeInBytes} B";

        double kb = sizeInBytes / 1024.0;
        if (kb < 1024) return $"{Math.Round(kb, 2)} KB";

        double mb = kb / 1024.0;
        if (mb < 1024) return $"{Math.Round(mb, 2)} MB";

        double gb = mb / 1024.0;
        return $"{Math.Round(gb, 2)} GB";
    }

    /// <summary>
    /// A total of zero gives infinity or NaN instead of throwing, because the division is floating
    /// point. The float also loses precision on large longs.
    /// </summary>
    public static string FormatProgress(this long total, long current)
    {
        // 1/total is taken first, so total 4 and current 1 gives 0.25, which P0 renders as 25 %.
        return $"{1.0f / total * current:P0}";
    }

    public static string FormatProgress(this int total, int current)
    {
        return $"{1.0f / total * current:P0}";
    }

    /// <summary>
    /// The result is an ISO-style UTC string with no zone suffix. A null, empty or unparseable
    /// input gives "".
    /// </summary>
    public static string ParseTimestamp(this string inputTimeStr)
    {
        var retVal = "";

        try
        {
            var dtDate = DateTime.Parse(inputTimeStr);
            // A MinValue date counts as no date and leaves the result empty.
            if (dtDate != DateTime.MinValue)
                retVal = dtDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
        }
        catch (Exception)
        {
            retVal = "";
        }

        return retVal;
    }

    /// <summary>
    /// Pads on the left to at least length characters and never truncates: 1234567 with length 12
    /// gives "   1,234,567".
    /// </summary>
    public static string FormatRightJustify(this int value, int length)
    {
        var result = value.ToString("###,###,##0");
        while (result.Length < length) result = " " + result;

        return result;
    }

    /// <summary>
    /// Thresholds are strictly greater than 1024, so exactly 1024 stays as "1,024 Bytes". Anything
    /// at or above a terabyte stays in GB.
    /// </summary>
    public static string FormatAsBytes(this double size)
    {
        var retVal = "";

        if (size > 1024)
        {
            size /= 1024.0;
            if (size > 1024)
            {
                size /= 1024.0;
                if (size > 1024)
                {
                    size /= 1024.0;
                    retVal = size.ToString("###,##0.0") + " GB";
                }
                else
                {
                    retVal = size.ToString("###,##0.0") + " MB";
                }
            }
            else
            {
                retVal = size.ToString("###,##0.0") + " KB";
            }
        }
        else
        {
            retVal = size.ToString("###,##0") + " Bytes";
        }

        return retVal;
    }

    public static string FormatAsBytes(this long size)
    {
        return FormatAsBytes((double)size);
    }

    public static string FormatAsBytes(this ulong size)
    {
        return FormatAsBytes((double)size);
    }

    /// <summary>
    ///     <para>
    ///         This method replaces any characters in a string that would break a RealityXChange format DAT file.
    ///     </para>
    ///     <para>Example:</para>
    ///     <para>"Some text with a "quote" in the middle" would become "Some text with a &quot;quote&quot; in the middle"</para>
    /// </summary>
    /// <param name="value">The value to cleanup.</param>
    /// <param name="bWebEncode">Flag specifying whether resulting value should be encoded for use in a web site</param>
    /// <returns>A string with all value-breaking characters escaped</returns>
    public static string CleanFieldValue(string value, bool bWebEncode)
    {
        var cleaned   = value;
        var prefaceIn = "";
        var postfaceIn = "";

        // Surrounding quotes are removed only when both ends have them and the length is over 2.
        // They are added back unescaped, so only the inner quotes become &quot;.
        if (cleaned.Length > 2 && cleaned.StartsWith("\"") && cleaned.EndsWith("\""))
        {
            cleaned    = cleaned.Substring(1, cleaned.Length - 2);
            prefaceIn  = "\"";
            postfaceIn = "\"";
        }

        cleaned = cleaned.Replace("\"", "&quot;");
        cleaned = cleaned.Replace("“", "&quot;");
        cleaned = cleaned.Replace("”", "&quot;");
        // Backslashes are doubled after the quote step, so the &quot; entities are left alone.
        cleaned = cleaned.Replace("\\", "\\\\");
        // CRLF is replaced before the lone LF and CR, so one Windows line break yields one <br>,
        // not two.
        cleaned = cleaned.Replace("\r\n", "<br>");
        cleaned = cleaned.Replace("\n", "<br>");
        cleaned = cleaned.Replace("\r", "<br>");
        cleaned = cleaned.Replace("\t", " ");

        // URL encoding runs after the <br> and &quot; substitutions, so those get encoded too. The
        // re-added outer quotes do not.
        if (bWebEncode) cleaned = WebUtility.UrlEncode(cleaned);

        return $"{prefaceIn}{cleaned}{postfaceIn}";
    }

    /// <summary>
    /// Only values made solely of digits, spaces, parentheses, dashes and an optional leading plus,
    /// at least 7 characters, count as phone numbers. These are reduced to digits only, so "+1
    /// (555) 123-4567" gives "15551234567".
    /// </summary>
    public static string CleanContactIfPhoneNumber(this string contactValue)
    {
        var regexVal = @"^\+?[0-9()\s-]{7,}$";
        var isMatch  = Regex.IsMatch(contactValue, regexVal);
        if (!isMatch)
            return contactValue;

        return Regex.Replace(contactValue, @"[^0-9]", "");
    }

    public static string CleanFieldForDAT(this string value)
    {
        // Normalize all linebreaks to carriage returns, then replace them with <br>
        var cleanValue = value
            .Replace("\r\n", "\r")
            .Replace("\n", "\r")
            .Replace("\r", "<br>");

        return cleanValue;
    }

    /// <summary>
    /// Line breaks are removed, not replaced, so words on either side of a break run together.
    /// </summary>
    public static string StripCharactersForDAT(this string value)
    {
        var cleanValue = value
            .Replace("\r\n", "")
            .Replace("\n", "")
            .Replace("\r", "");

        return cleanValue;
    }

    /// <summary>
    /// The timeZone argument is not used. Conversion treats an unspecified-kind date as local time.
    /// Unparseable input is returned as is.
    /// </summary>
    public static string FormatDate(string sInputDate, string timeZone)
    {
        var dtFixedDate = DateTime.TryParse(sInputDate, out var dtSearched);
        if (!dtFixedDate)
            return sInputDate;

        var sResult = dtSearched.ToUniversalTime()
            .ToString("s");
        return sResult;
    }

    public static string SafeFileName(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        // Strip any claimed folder structure and keep only final file segment
        var lastPathSeparator = value.LastIndexOfAny(new[] { '/', '\\' });
        var fileNameCandidate = lastPathSeparator >= 0 
            ? value.Substring(lastPathSeparator + 1) 
            : value;

        if (string.IsNullOrWhiteSpace(fileNameCandidate))
            return string.Empty;

        fileNameCandidate = fileNameCandidate.Trim();
        // "." and ".." would resolve to a directory, so they are rejected after trimming.
        if (fileNameCandidate == "." || fileNameCandidate == "..")
            return string.Empty;

        // A single invalid character rejects the whole name, returning "" rather than stripping
        // it.
        var invalidChars = Path.GetInvalidFileNameChars();
        foreach (var character in fileNameCandidate)
            if (Array.IndexOf(invalidChars, character) >= 0)
                return string.Empty;

        return fileNameCandidate;
    }

    public static string SafeFileExtension(this string value)
    {
        var safeFileName = value.SafeFileName();
        if (string.IsNullOrEmpty(safeFileName))
            return string.Empty;

        var lastDot = safeFileName.LastIndexOf('.');
        // A dot at index 0 means a dotfile such as ".gitignore", which has no extension. A
        // trailing dot also yields "".
        if (lastDot <= 0 || lastDot == safeFileName.Length - 1)
            return string.Empty;

        return safeFileName.Substring(lastDot); // The result includes the leading '.'
    }

    /// <summary>
    ///     <para>Given a VirtualFilePath like some/thing/at/custodian..., separate out the filename</para>
    /// </summary>
    /// <param name="virtualFilePath">VirtualFilePath</param>
    /// <returns>filename string</returns>
    public static string VirtualFilePathToFileName(this string virtualFilePath)
    {
        return Path.GetFileName(virtualFilePath);
    }

    /// <summary>
    ///     <para>Escapes a string putting it into a state where it's less likely to foil SQL</para>
    /// </summary>
    /// <param name="uncleanValue">Value to escape</param>
    /// <param name="bAllTypes">
    ///     <para>
    ///         Optional indicator of whether we are using this for all data types or just fallout from text query
    ///         building
    ///     </para>
    /// </param>
    /// <returns>Returns a string with all problematic characters escaped</returns>
    public static string EscapeForSql(this string uncleanValue, bool bAllTypes = false)
    {
        // Return empty/null input unchanged
        if (String.IsNullOrEmpty(uncleanValue))
            return uncleanValue;

        // Text mode doubles single quotes only. The full mode also backslash-escapes LIKE
        // wildcards and brackets.
        if (!bAllTypes)
        {
            // Just handle the value for a text-escape
            return uncleanValue
                   .Replace("'", "''");
        }
        else
        {
            // Handle most of the worrisome characters that often need to be escaped for any data-type
            return uncleanValue
                   .Replace("'", "''")
                   .Replace(@"\", @"\\")
                   .Replace("%", @"\%")
                   .Replace("_", @"\_")
                   .Replace("[", @"\[")
                   .Replace("]", @"\]")
                   .Replace("^", @"\^");
        }
    }

    /// <summary>
    /// 32-bit FNV-1a over UTF-16 code units. Unlike string.GetHashCode, it is stable across
    /// processes. The unchecked block lets the multiply wrap around. An empty string returns the
    /// offset basis.
    /// </summary>
    public static int GetDeterministicHashCode(this string str)
    {
        unchecked
        {
            return str.Aggregate(-2128831035, (current, c) => (current ^ c) * 16777619);
        }
    }

    /// <summary>
    /// <para>Return the first non-empty string from a list of strings, or String.Empty if all are empty/null.</para>
    /// </summary>
    /// <param name="strings">The list of strings to check for non-empty values.</param>
    /// <returns>The first non-empty string, or String.Empty if all strings are null or empty.</returns>
    public static string Coalesce(params string[] strings)
    {
        return Coalesce(strings, true);
    }

    /// <summary>
    /// <para>Return the first non-empty string from a list of strings, or String.Empty if all are empty/null.</para>
    /// </summary>
    /// <param name="strings">The list of strings to check for non-empty values.</param>
    /// <param name="treatWhiteSpaceAsEmpty">If true, treat strings containing only whitespace as empty. If false, only treat null or empty strings as empty.</param>
    /// <returns>The first non-empty string, or String.Empty if all strings are null or empty.</returns>
    public static string Coalesce(IEnumerable<string> strings, bool treatWhiteSpaceAsEmpty = true)
    {
        if (strings == null)
        {
            return String.Empty;
        }
        
        // The default treats whitespace-only entries as missing, so Coalesce(" ", "a") gives "a".
        Func<string, bool> predicate = treatWhiteSpaceAsEmpty 
            ? (s => !String.IsNullOrWhiteSpace(s))
            : (s => !String.IsNullOrEmpty(s));
            
        return strings.FirstOrDefault(predicate) ?? String.Empty;
    }
}
