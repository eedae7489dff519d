using System;

namespace IXVARO.PstMsgProcessor.Util
{
	/// <summary>
	/// Represents a Column Descriptor used to locate a property value or subnode in a 
	/// data or subnode table. (MS-PST section 2.3.4.4)
	/// </summary>
	public struct ColDesc
	{
		/// <summary>
		/// The number of bytes used to describe the value of this prop.
		/// </summary>
		public byte CbData;

		/// <summary>
		/// Column bit number from the BreakTable in the matching RowMatrix for this table.
		/// </summary>
		public byte IBit;

		/// <summary>
		/// Ib refers to HNPAGEHDR if the table is a heap and CbData is less than or equal to 4 bytes. Otherwise it refers to HID.
		/// </summary>
		public ushort IbData;

		/// <summary>
		/// Index of this column.
		/// </summary>
		public int Index;

		/// <summary>
		/// The extracted PropertyId.
		/// </summary>
		public ushort PropertyId;

		/// <summary>
		/// The 4-byte, full tag for this description.
		/// </summary>
		public uint Tag;

		/// <summary>
		/// The PropertyType of this description, extracted from the Tag.
		/// </summary>
		public PropertyType TagType;

		public ColDesc(byte cbData, byte iBit, ushort ibData, int index, uint tag)
		{
			CbData = cbData;
			IBit = iBit;
			IbData = ibData;
			Index = index;
			Tag = tag;
			// The low 16 bits of the tag give the type and the high 16 the id. Tag 0x0037001F
			// yields id 0x0037 and type 0x001F.
			TagType = (PropertyType)(ushort)(tag & 0x0000ffff);
			PropertyId = (ushort)(tag >> 16);
		}

		/// <summary>
		/// Reads eight bytes: the tag at 0 to 3 (type in the low half, id in the high), IbData at
		/// 4, CbData at 6 and IBit at 7.
		/// </summary>
		public ColDesc(byte[] coldesc, int index)
		{
			Index = index;
			Tag = BitConverter.ToUInt32(coldesc, 0);
			TagType = (PropertyType)BitConverter.ToUInt16(coldesc, 0);
			PropertyId = BitConverter.ToUInt16(coldesc, 2);
			IbData = BitConverter.ToUInt16(coldesc, 4);
			CbData = coldesc[6];
			IBit = coldesc[7];
		}
	}
}
