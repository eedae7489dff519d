/*
 * Holds a date and time as eight ushort fields in a fixed 16-byte layout, two bytes per field in
 * declaration order from Year to Milliseconds. GenerateSystemTime builds a value either from a
 * byte array at an offset or from a DateTime. GetBytes writes the same layout back. BitConverter
 * uses the machine's byte order for both reading and writing, so bytes read and then written come
 * back unchanged.
 */
using System;

namespace IXVARO.PstMsgProcessor.Output
{
	public struct SystemTime
	{
		public ushort Year;
		public ushort Month;
		public ushort DayOfWeek;
		public ushort Day;
		public ushort Hour;
		public ushort Minute;
		public ushort Second;
		public ushort Milliseconds;

		public SystemTime(ushort year, ushort month, ushort dayOfWeek, ushort day, ushort hour, ushort minute,
			ushort second, ushort milliseconds)
		{
			this.Year = year;
			this.Month = month;
			this.DayOfWeek = dayOfWeek;
			this.Day = day;
			this.Hour = hour;
			this.Minute = minute;
			this.Second = second;
			this.Milliseconds = milliseconds;
		}

		/// <summary>
		/// The time-of-day fields are zeroed, which leaves a date-only value.
		/// </summary>
		public SystemTime(ushort year, ushort month, ushort dayOfWeek, ushort day)
		{
			this.Year = year;
			this.Month = month;
			this.DayOfWeek = dayOfWeek;
			this.Day = day;
			this.Hour = 0;
			this.Minute = 0;
			this.Second = 0;
			this.Milliseconds = 0;
		}

		public static SystemTime GenerateSystemTime(byte[] data)
		{
			return (GenerateSystemTime(data, 0));
		}

		/// <summary>
		/// Needs 16 bytes from start. For example, start = 4 reads bytes 4 to 19, with Year from
		/// bytes 4 and 5 and Milliseconds from bytes 18 and 19.
		/// </summary>
		public static SystemTime GenerateSystemTime(byte[] data, int start)
		{
			var systemTime = new SystemTime
			{
				Year = BitConverter.ToUInt16(data, start),
				Month = BitConverter.ToUInt16(data, start + 2),
				DayOfWeek = BitConverter.ToUInt16(data, start + 4),
				Day = BitConverter.ToUInt16(data, start + 6),
				Hour = BitConverter.ToUInt16(data, start + 8),
				Minute = BitConverter.ToUInt16(data, start + 10),
				Second = BitConverter.ToUInt16(data, start + 12),
				Milliseconds = BitConverter.ToUInt16(data, start + 14),
			};
			return (systemTime);
		}

		/// <summary>
		/// DayOfWeek takes the System.DayOfWeek number, where Sunday is 0.
		/// </summary>
		public static SystemTime GenerateSystemTime(DateTime time)
		{
			var systemTime = new SystemTime
			{
				Year = (ushort) time.Year,
				Month = (ushort) time.Month,
				DayOfWeek = (ushort) time.DayOfWeek,
				Day = (ushort) time.Day,
				Hour = (ushort) time.Hour,
				Minute = (ushort) time.Minute,
				Second = (ushort) time.Second,
				Milliseconds = (ushort) time.Millisecond
			};
			return (systemTime);
		}

		/// <summary>
		/// Initialized once, when the type is first initialized, from the UTC clock. It keeps that
		/// value afterwards and does not track the current time.
		/// </summary>
		public static SystemTime Now = SystemTime.GenerateSystemTime(DateTime.UtcNow);

		/// <summary>
		/// Each field is copied as two bytes into its slot, matching the offsets GenerateSystemTime
		/// reads.
		/// </summary>
		public byte[] GetBytes()
		{
			var bytes = new byte[16];
			Array.Copy(BitConverter.GetBytes(this.Year), 0, bytes, 0, 2);
			Array.Copy(BitConverter.GetBytes(this.Month), 0, bytes, 2, 2);
			Array.Copy(BitConverter.GetBytes(this.DayOfWeek), 0, bytes, 4, 2);
			Array.Copy(BitConverter.GetBytes(this.Day), 0, bytes, 6, 2);
			Array.Copy(BitConverter.GetBytes(this.Hour), 0, bytes, 8, 2);
			Array.Copy(BitConverter.GetBytes(this.Minute), 0, bytes, 10, 2);
			Array.Copy(BitConverter.GetBytes(this.Second), 0, bytes, 12, 2);
			Array.Copy(BitConverter.GetBytes(this.Milliseconds), 0, bytes, 14, 2);
			return (bytes);
		}
	}
}
