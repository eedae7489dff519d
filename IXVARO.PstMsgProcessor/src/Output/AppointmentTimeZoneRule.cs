/*
 * Reads and writes one fixed-size 66-byte time zone rule record. GenerateTimeZoneRule parses
 * fields at fixed offsets with BitConverter, and GetBytes writes the same fields back at the same
 * offsets. Bytes 8 to 21 are neither read nor written, so they come back as zero.
 */
using System;

namespace IXVARO.PstMsgProcessor.Output
{
    public class AppointmentTimeZoneRule
    {
        public int Bias { get; private set; }

        public int DaylightBias { get; private set; }

        public SystemTime DaylightDate { get; private set; }

        public int EffectiveYear { get; private set; }

        public bool IsEffectiveRule { get; private set; }

        public bool IsRecurring { get; private set; }

        public int StandardBias { get; private set; }

        public SystemTime StandardDate { get; private set; }

        /// <summary>
        /// Indicates whether the timezone supports Daylight savings time or not.
        /// The rule determines this by evaluating whether the daylight transition
        /// type has a month value of 0 or not.
        /// </summary>
        public bool SupportsDst => DaylightDate.Month != 0;

        /// <summary>
        /// Expects at least 66 bytes and ignores the first four. The two SystemTime fields take 16
        /// bytes each, starting at 34 and 50.
        /// </summary>
        public static AppointmentTimeZoneRule GenerateTimeZoneRule(byte[] tzData)
        {
            var ret = new AppointmentTimeZoneRule();

            ushort flags = BitConverter.ToUInt16(tzData, 4);
            // Bit 0 of flags marks a recurring rule and bit 1 marks the effective rule; for
            // example, flags 3 sets both.
            ret.IsRecurring = (flags & 1) == 1;
            ret.IsEffectiveRule = (flags & 2) == 2;

            ret.EffectiveYear = BitConverter.ToUInt16(tzData, 6);
            ret.Bias = BitConverter.ToInt32(tzData, 22);
            ret.StandardBias = BitConverter.ToInt32(tzData, 26);
            ret.DaylightBias = BitConverter.ToInt32(tzData, 30);
            ret.StandardDate = SystemTime.GenerateSystemTime(tzData, 34);
            ret.DaylightDate = SystemTime.GenerateSystemTime(tzData, 50);

            return ret;
        }

        public byte[] GetBytes()
        {
            var bytes = new byte[66];

            bytes[0] = 2;
            bytes[1] = 1;
            Array.Copy(BitConverter.GetBytes((ushort)62), 0, bytes, 2, 2);
            // Rebuilds the bits parsed at offset 4: recurring adds 1 and effective adds 2, so both
            // together give 3.
            ushort flags = 0;
            if (IsRecurring)
            {
                flags++;
            }

            if (IsEffectiveRule)
            {
                flags += 2;
            }

            Array.Copy(BitConverter.GetBytes(flags), 0, bytes, 4, 2);
            // EffectiveYear is narrowed to ushort, so only its low 16 bits are kept.
            Array.Copy(BitConverter.GetBytes((ushort)EffectiveYear), 0, bytes, 6, 2);
            Array.Copy(BitConverter.GetBytes(Bias), 0, bytes, 22, 4);
            Array.Copy(BitConverter.GetBytes(StandardBias), 0, bytes, 26, 4);
            Array.Copy(BitConverter.GetBytes(DaylightBias), 0, bytes, 30, 4);
            Array.Copy(StandardDate.GetBytes(), 0, bytes, 34, 16);
            Array.Copy(DaylightDate.GetBytes(), 0, bytes, 50, 16);

            return bytes;
        }
    }
}
