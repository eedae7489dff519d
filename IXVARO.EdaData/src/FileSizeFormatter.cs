/*
 * Formats numeric byte counts as readable sizes when passed as the provider to string.Format.
 * GetFormat returns this object for ICustomFormatter requests, and Format then handles specifiers
 * starting with FS, KB, MB or GB by scaling with powers of 1024 and appending the unit. Any other
 * specifier or argument type goes to the argument's own formatting.
 */
namespace IXVARO.EdaData;

internal sealed class FileSizeFormatter : IFormatProvider, ICustomFormatter
{
    private const string ByteFormat = "B";
    private const string FileSizeFormat = "FS";
    private const string GigaByteFormat = "GB";
    private const string KiloByteFormat = "KB";
    private const string MegaByteFormat = "MB";

    private static readonly decimal OneGigaByte = 1024 * 1024 * 1024;
    private static readonly decimal OneKiloByte = 1024;
    private static readonly decimal OneMegaByte = 1024 * 1024;

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
        // Null, blank, or any specifier not starting with one of these four prefixes (in any case)
        // is formatted normally.
        if (string.IsNullOrWhiteSpace(format) ||
            (!format.StartsWith(FileSizeFormat, StringComparison.OrdinalIgnoreCase) &&
             !format.StartsWith(KiloByteFormat, StringComparison.OrdinalIgnoreCase) &&
             !format.StartsWith(MegaByteFormat, StringComparison.OrdinalIgnoreCase) &&
             !format.StartsWith(GigaByteFormat, StringComparison.OrdinalIgnoreCase)))
        {
            return DefaultFormat(format, arg, formatProvider);
        }

        // Only these five numeric types are scaled; float, short and other types fall back to
        // default formatting.
        if (!(arg is long)    &&
            !(arg is decimal) &&
            !(arg is int)     &&
            !(arg is ulong)   &&
            !(arg is double))
        {
            return DefaultFormat(format, arg, formatProvider);
        }

        decimal amt;
        try
        {
            amt = Convert.ToDecimal(arg);
        }
        catch (InvalidCastException)
        {
            return DefaultFormat(format, arg, formatProvider);
        }

        string sizeUnit;
        // Fixed units always divide, so 512 with KB gives 0.50 KB.
        switch (format.Substring(0, 2).ToUpper())
        {
            case KiloByteFormat:
                amt      /= 1024;
                sizeUnit =  KiloByteFormat;
                break;
            case MegaByteFormat:
                amt      /= 1024 * 1024;
                sizeUnit =  MegaByteFormat;
                break;
            case GigaByteFormat:
                amt      /= 1024 * 1024 * 1024;
                sizeUnit =  GigaByteFormat;
                break;
            case FileSizeFormat:
                // FS picks the largest unit the value strictly exceeds: 1536 exceeds 1024 but not
                // 1048576, so it prints as 1.50 KB; exactly 1024 is not over the threshold and
                // stays in bytes.
                if (amt > OneGigaByte)
                {
                    amt      /= OneGigaByte;
                    sizeUnit =  GigaByteFormat;
                }
                else if (amt > OneMegaByte)
                {
                    amt      /= OneMegaByte;
                    sizeUnit =  MegaByteFormat;
                }
                else if (amt > OneKiloByte)
                {
                    amt      /= OneKiloByte;
                    sizeUnit =  KiloByteFormat;
                }
                else
                {
                    sizeUnit =  ByteFormat;
                }

                break;
            default:
                sizeUnit = ByteFormat;
                break;
        }

        // Text after the two-letter prefix becomes the N precision, defaulting to 2, so KB0 with
        // 2048 gives 2 KB.
        var remainingStr = format.Substring(2);
        if (string.IsNullOrWhiteSpace(remainingStr))
        {
            remainingStr = "2";
        }

        return string.Format("{0:N" + remainingStr + "} {1}", amt, sizeUnit);
    }

    /// <summary>
    /// Returning this for ICustomFormatter is what makes string.Format send each argument through
    /// Format; other requests get null.
    /// </summary>
    public object GetFormat(Type formatType)
    {
        if (formatType == typeof(ICustomFormatter)) return this;
        return null;
    }

    private static string DefaultFormat(string format, object arg, IFormatProvider formatProvider)
    {
        if (arg is IFormattable formattableArg)
        {
            return formattableArg.ToString(format, formatProvider);
        }

        return arg.ToString();
    }
}
