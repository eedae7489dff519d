using System;

namespace IXVARO.PstMsgProcessor.Util
{
	/// <summary>
	/// Represents the fields of a Node ID.
	/// </summary>
	/// <remarks>Inside of the PST file are small abstractions called nodes. 
	/// Nodes are linked together to form strongly connected object graphs that can then 
	/// represent messaging objects such as an email. Inside of each node is a reference 
	/// to a node ID.
	/// 
	/// The NID is a UINT64. The format of this value is different between Unicode and 
	/// ANSI files. For Unicode PSTs, the top 32 bits are always zero. For ANSI PSTs, the 
	/// top 27 bits are always zero, and the extra 32 bits (that are normally zero) are used 
	/// for extending the NID Index to 2097151.</remarks>
	[Serializable]
	public class Nid : IEquatable<Nid>
	{
		public Nid() { }

		public Nid(uint value, FileType fileType)
		{
			FileType = fileType;
			SetValues(value);
		}

		public Nid(byte[] nidBytes, FileType fileType)
		{
			FileType = fileType;
			uint value = BitConverter.ToUInt32(nidBytes, 0);
			SetValues(value);
		}

		public Nid(ushort type, ushort blockIndex, ushort zeroIndex, FileType fileType)
		{
			FileType = fileType;
			Type = type;
			BlockIndex = blockIndex;
			ZeroIndex = zeroIndex;
		}

		public FileType FileType { get; set; }

		public ushort BlockIndex { get; set; }

		public byte[] Bytes => BitConverter.GetBytes((ulong)Value);

		public uint FullIndex { get; set; }

		/// <summary>
		/// The raw Index.
		/// </summary>
		public ushort Index { get; set; }

		/// <summary>
		/// The NidType of this instance.
		/// </summary>
		public NidType NidType => Enum.IsDefined(typeof(NidType), (int)Type) ? (NidType)Type : NidType.None;

		/// <summary>
		/// The SpecialInterestNid enum that corresponds to this instance backed by
		/// it's value while it accounts for it's zero-index format.
		/// </summary>
		public SpecialInterestNid SpecialInterestNid => Enum.IsDefined(typeof(SpecialInterestNid), (int)Value) ? (SpecialInterestNid)(int)Value : SpecialInterestNid.None;

		/// <summary>
		/// The raw type.
		/// </summary>
		public ushort Type { get; set; }

		public uint Value =>
			(uint)((FileType == FileType.Ost2013 ? this.BlockIndex << 19 : this.BlockIndex << 16) | this.Index << 5 | this.Type);

		/// <summary>
		/// The corrected index, which counts from 0.
		/// </summary>
		public ushort ZeroIndex
		{
			get { return (ushort)(Index - 1); }
			set { this.Index = (ushort)(value + 1); }
		}

		private void SetValues(uint value)
		{
			FullIndex = value >> 5;
			Type = (ushort)(value & 0x1f);
			Index = FileType == FileType.Ost2013 ? (ushort)((value >> 5) & 0x3fff) : (ushort)((value >> 5) & 0x7ff);
			BlockIndex = FileType == FileType.Ost2013 ? (ushort)(value >> 19) : (ushort)(value >> 16);
		}

		public string ToString(string namePrefix)
		{
			return string.Format("0x{1:X8} [{0}Type = 0x{2:X2}; {0}Index = 0x{3:X4}; {0}BlockIndex = 0x{4:X4}]", namePrefix, Value, Type, Index, BlockIndex);
		}

		#region IEquatable

		public bool Equals(Nid other)
		{
			uint? result = other?.Value;
			uint partner = this.Value;
			return result == partner;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj.GetType() == this.GetType() && Equals(obj as Nid);
		}

		public override int GetHashCode()
		{
			return (int)Value;
		}

		#endregion

		public override string ToString()
		{
			return string.Format("0x{0:X8} [Type = 0x{1:X2}; Index = 0x{2:X4}; BlockIndex = 0x{3:X4}]", Value, Type, Index, BlockIndex);
		}
	}
}
