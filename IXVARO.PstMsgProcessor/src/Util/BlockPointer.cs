using System;

namespace IXVARO.PstMsgProcessor.Util
{
	/// <summary>
	/// Data block 
	/// </summary>
	[Serializable]
	public class BlockPointer
	{
		public BlockType BlockType { get; set; }

		public uint InflatedSize { get; set; }

		/// <summary>
		/// Offset relative to the start of the PST file.
		/// </summary>
		public ulong Position { get; set; }

		public uint StoredSize { get; set; }

		public override string ToString()
		{
			// X8 pads to at least eight hex digits, so a Position above 32 bits prints longer.
			return $"[BlockType = {BlockType}; Position = 0x{Position:X8}; InflatedSize = 0x{InflatedSize:X8}; StoredSize = 0x{StoredSize:X8}]";
		}
	}
}
