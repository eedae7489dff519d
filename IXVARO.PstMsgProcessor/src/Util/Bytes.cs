/*
 * Static helpers that turn raw values into text or bytes. Integers are read from a byte array at
 * an offset and printed as decimal or zero-padded uppercase hex, with an optional "0x" prefix.
 * Overloads taking a uint value or uint offset cast it to int and delegate to the int version, so
 * each format lives in one place. Byte arrays convert to and from hex strings through
 * SoapHexBinary, and a DateTime converts to the byte forms of an epoch-based tick count or day
 * count.
 */
using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace IXVARO.PstMsgProcessor.Util
{
    /// <summary>
    ///     Convert bytes to a variety of ascii strings.  The hex and decimals are not converted
    ///     as they might be - there is no way to know if the numbers are shorts (1100100000000000),
    ///     ints (11001000000000000000000000000000), or longs.
    /// </summary>
    public static class Bytes
    {
        /// <summary>
        /// BitConverter reads in the machine's byte order, which is little-endian on common
        /// platforms. The range from start must hold 4 bytes, or BitConverter throws.
        /// </summary>
        public static string DecInt(byte[] value, int start)
        {
            return BitConverter.ToInt32(value, start).ToString();
        }

        public static string DecLong(byte[] value, int start)
        {
            return BitConverter.ToInt64(value, start).ToString();
        }
        public static string DecShort(byte[] value, uint start)
        {
            return DecShort(value, (int)start);
        }

        public static string DecShort(byte[] value, int start)
        {
            return BitConverter.ToInt16(value, start).ToString();
        }

        /// <summary>
        /// The unchecked cast keeps the bit pattern, and the X2 width is only a minimum: a value of
        /// 0x1FF prints as "0x1FF", not two digits.
        /// </summary>
        public static string HexByte(uint value, bool includeHexSymbol = true)
        {
            return HexByte((int)value, includeHexSymbol);
        }

        public static string HexByte(int value, bool includeHexSymbol = true)
        {
            if (!includeHexSymbol)
                return string.Format("{0:X2}", value);

            return string.Format("0x{0:X2}", value);
        }

        /// <summary>
        /// Casting uint to int keeps the bits, and hex formatting of an int prints its
        /// two's-complement bits, so 0xFFFFFFFF prints "0xFFFFFFFF" rather than a negative number.
        /// </summary>
        public static string HexInt(uint value, bool includeHexSymbol = true)
        {
            return HexInt((int)value, includeHexSymbol);
        }

        public static string HexInt(int value, bool includeHexSymbol = true)
        {
            if (!includeHexSymbol)
                return string.Format("{0:X8}", value);

            return string.Format("0x{0:X8}", value);
        }

        public static string HexInt(byte[] value, uint start, bool includeHexSymbol = true)
        {
            return HexInt(value, (int)start, includeHexSymbol);
        }

        public static string HexInt(byte[] value, int start, bool includeHexSymbol = true)
        {
            return HexInt(BitConverter.ToInt32(value, start), includeHexSymbol);
        }

        public static string HexLong(byte[] value, uint start, bool includeHexSymbol = true)
        {
            return HexLong(value, (int)start, includeHexSymbol);
        }

        public static string HexLong(byte[] value, int start, bool includeHexSymbol = true)
        {
            return HexLong(BitConverter.ToUInt64(value, start), includeHexSymbol);
        }

        /// <summary>
        /// X8 pads to at least 8 digits but never truncates, so 0x123456789 prints all 9 digits;
        /// HexLong16 pads every value to 16.
        /// </summary>
        public static string HexLong(ulong value, bool includeHexSymbol = true)
        {
            if (!includeHexSymbol)
                return string.Format("{0:X8}", value);

            return string.Format("0x{0:X8}", value);
        }

        public static string HexLong16(byte[] value, uint start, bool includeHexSymbol = true)
        {
            return HexLong16(value, (int)start, includeHexSymbol);
        }

        public static string HexLong16(byte[] value, int start, bool includeHexSymbol = true)
        {
            return HexLong16(BitConverter.ToUInt64(value, start), includeHexSymbol);
        }

        public static string HexLong16(ulong value, bool includeHexSymbol = true)
        {
            if (!includeHexSymbol)
                return string.Format("{0:X16}", value);

            return string.Format("0x{0:X16}", value);
        }

        public static string HexShort(int value, bool includeHexSymbol = true)
        {
            if (!includeHexSymbol)
                return string.Format("{0:X4}", value);

            return string.Format("0x{0:X4}", value);
        }

        public static string HexShort(uint value, bool includeHexSymbol = true)
        {
            return HexShort((int)value, includeHexSymbol);
        }

        public static string HexShort(byte[] value, int start, bool includeHexSymbol = true)
        {
            return HexShort(BitConverter.ToInt16(value, start), includeHexSymbol);
        }

        public static string HexShort(byte[] value, uint start, bool includeHexSymbol = true)
        {
            return HexShort(value, (int)start, includeHexSymbol);
        }

        /// <summary>
        /// The loop starts at the highest of the three bytes and shifts each earlier one in below
        /// it, so the bytes are read little-endian: 01 02 03 gives "0x030201". Indexes start
        /// through start+2 must exist.
        /// </summary>
        public static string HexTriple(byte[] value, int start, bool includeHexSymbol = true)
        {
            var m = 0;

            for (var i = start + 2; i >= start; i--)
            {
                m <<= 8;
                m += value[i];
            }

            if (!includeHexSymbol)
                return string.Format("{0:X6}", m);

            return string.Format("0x{0:X6}", m);
        }

        /// <summary>
        /// Null gives an empty string rather than an exception; otherwise the bytes come out as hex
        /// digit pairs with no separators.
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            return bytes != null ? new SoapHexBinary(bytes).ToString() : string.Empty;
        }

        /// <summary>
        /// A null or empty string gives null, not an empty array.
        /// </summary>
        public static byte[] ToByteArray(this string byteString)
        {
            return !string.IsNullOrEmpty(byteString) ? SoapHexBinary.Parse(byteString).Value : null;
        }

        /// <summary>
        /// ToUniversalTime treats a local or unspecified kind as local time. Ticks are
        /// 100-nanosecond units counted from the 1601 epoch, and the long is written as 8 bytes in
        /// machine order.
        /// </summary>
        public static byte[] ToDateTimeBytes(this DateTime input)
        {
            //cannot convert minvalue as it is below 1601 and below filetime
            if (input == DateTime.MinValue)
                return null;

            //translate to UTC
            input = input.ToUniversalTime();

            //return the entire value
            return BitConverter.GetBytes(input.Subtract(new DateTime(1601, 1, 1)).Ticks);
        }

        /// <summary>
        /// TotalDays is a double counted from the 1899 epoch after UTC conversion, so noon on the
        /// day after the epoch gives 1.5. It is written as 8 bytes.
        /// </summary>
        public static byte[] ToFloatingTimeBytes(this DateTime input)
        {
            //cannot convert minvalue as it is below 1601 and below filetime
            if (input == DateTime.MinValue)
                return null;

            //translate to UTC
            input = input.ToUniversalTime();

            //return the entire value
            return BitConverter.GetBytes(input.Subtract(new DateTime(1899, 12, 30)).TotalDays);
        }
    }
}
