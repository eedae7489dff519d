/*
 * Holds a block ID together with a byte offset, and can write them out as one 16-byte record.
 */
using System;

namespace IXVARO.PstMsgProcessor.Util
{
	/// <summary>
	/// Block reference, [MS-PST] 2.2.2.4
	/// </summary>
	[Serializable]
	public class Bref
	{
		public Bref() { }

		public Bref(ulong bid, ulong ib)
		{
			Bid = bid;
			Ib = ib;
		}

		public ulong Bid { get; set; }

		public ulong Ib { get; set; }

		public byte[] GetBytes()
		{
			// Bid fills bytes 0 to 7 and Ib fills bytes 8 to 15, in BitConverter's machine byte
			// order.
			var retval = new byte[16];
			Array.Copy(BitConverter.GetBytes(Bid), 0, retval, 0, 8);
			Array.Copy(BitConverter.GetBytes(Ib), 0, retval, 8, 8);
			return retval;
		}

		public override string ToString()
		{
			return $"[Bid = 0x{Bid:X8}; Ib = 0x{Ib:X8}]";
		}
	}
}
