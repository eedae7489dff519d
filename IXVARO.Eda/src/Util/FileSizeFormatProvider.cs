using System;

namespace IXVARO.Eda.Util
{
    /// <summary>    
    ///Provides functionality to format the value of an object into a file size string representation.
    /// </summary>   
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private const string FileSizeFormat = "FS";

        private const string KiloByteFormat = "KB";
        private const string MegaByteFormat = "MB";
        private const string GigaByteFormat = "GB";
        private const string ByteFormat = "B";
        private static readonly decimal OneKiloByte = 1024M;
        private static readonly decimal OneMegaByte = OneKiloByte * OneKiloByte;

        private static readonly decimal OneGigaByte = OneKiloByte * OneMegaByte;

        /// <summary>      
        /// Formats the value of the specified object based on the specified format.
        /// </summary>
        /// <param name="format">A format specification that indicates how to format the value of arg</param>
        /// <param name="arg">The object to format.</param>
        /// <param name="formatProvider">An System.IFormatProvider that supplies format information about the current instance.</param>
        /// <returns></returns>
        /// <remarks>
        /// The value provide in the arg param will be formatted according to the following rules:
        /// # Supported value of arg:   Long, Int, Decimal and ULong
        /// # If arg is not a supported type, the default system behavior for string formatting 
        ///     is used to format the input.    
        /// # If the format specifier does not match any known formatter specifier the default
        ///    system behavior for string formatting is used to format the input.
        /// 
        /// Method call syntax:
        /// 
        ///     ToString(format>
        /// 
        /// where format is:
        /// 
        ///  FS[n] // FS = FileSize, B = Bytes, KB = Kilobytes, MB = Megabytes, GB = Gigabytes [n] optional significance specifier (decimal point format). Eg. FS, FS0, B, KB01, MB2
        ///  This will return the a string consising of the value of arg formatted according to the file size and specified significance.
        /// </remarks>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            decimal fileSize = 0;
            string suffix = string.Empty;
            string significance = string.Empty;

            // A format starting with "B" is accepted here, so the "B" case noted in the remarks
            // is reached. The prefix match ignores case.
            if (string.IsNullOrWhiteSpace(format) || !format.StartsWith(FileSizeFormatProvider.FileSizeFormat, StringComparison.OrdinalIgnoreCase)
                && !format.StartsWith(FileSizeFormatProvider.KiloByteFormat, StringComparison.OrdinalIgnoreCase)
                && !format.StartsWith(FileSizeFormatProvider.MegaByteFormat, StringComparison.OrdinalIgnoreCase)
                && !format.StartsWith(FileSizeFormatProvider.GigaByteFormat, StringComparison.OrdinalIgnoreCase)
                && !format.StartsWith(FileSizeFormatProvider.ByteFormat, StringComparison.OrdinalIgnoreCase))
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            // Whatever follows the unit is the decimal count, for example "MB1" gives
            // 1. It is inserted directly into an N format.
            int unitLength = format.StartsWith(FileSizeFormatProvider.ByteFormat, StringComparison.OrdinalIgnoreCase) ? 1 : 2;
            significance = format.Substring(unitLength);

            // Double is accepted as well as the types listed in the remarks.
            if (!(arg is long) && !(arg is decimal) && !(arg is int) && !(arg is ulong) && !(arg is double))
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            try
            {
                fileSize = Convert.ToDecimal(arg);
            }
            catch (InvalidCastException)
            {
                return DefaultFormat(format, arg, formatProvider);
            }
            switch (format.Substring(0, unitLength).ToUpper())
            {
                case KiloByteFormat:
                    fileSize = fileSize / OneKiloByte;
                    suffix = KiloByteFormat;
                    break;
                case MegaByteFormat:
                    fileSize = fileSize / OneMegaByte;
                    suffix = MegaByteFormat;
                    break;
                case GigaByteFormat:
                    fileSize = fileSize / OneGigaByte;
                    suffix = GigaByteFormat;
                    break;
                case FileSizeFormat:
                    // The thresholds are strict: exactly 1024 stays as "1,024.00 B", and 1025
                    // becomes "1.00 KB".
                    if (fileSize > OneGigaByte)
                    {
                        fileSize = fileSize / OneGigaByte;
                        suffix = GigaByteFormat;
                    }
                    else if (fileSize > OneMegaByte)
                    {
                        fileSize = fileSize / OneMegaByte;
                        suffix = MegaByteFormat;
                    }
                    else if (fileSize > OneKiloByte)
                    {
                        fileSize = fileSize / OneKiloByte;
                        suffix = KiloByteFormat;
                    }
                    else
                    {
                        suffix = FileSizeFormatProvider.ByteFormat;
                    }
                    break;
                default:
                    suffix = FileSizeFormatProvider.ByteFormat;
                    break;
            }


            if (string.IsNullOrWhiteSpace(significance))
            {
                // The default is two decimals, so 3 MB formatted with "MB" gives "3.00 MB".
                significance = "2";
            }
            
            return string.Format("{0:N" + significance + "} {1}", fileSize, suffix);
        }
        ///<summary>
        /// Returns an object that provides formatting services for the specified type.
        ///</summary>
        ///<param name="formatType">An instance of System.Type that defines the requested formatting service.</param>
        ///<returns>An instance of System.Type that defines the requested formatting service.</returns>
        public object GetFormat(Type formatType)
        {
            // Returning itself only for ICustomFormatter is what makes string.Format route every
            // placeholder through Format.
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }

        private static string DefaultFormat(string format, object arg, IFormatProvider formatProvider)
        {
            IFormattable formattable = arg as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(format, formatProvider);
            }
            else
            {
                // A null arg gives an empty string.
                return arg == null ? string.Empty : arg.ToString();
            }
        }
    }
}
