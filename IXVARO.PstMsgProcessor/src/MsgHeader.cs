using System;
using System.Collections.Generic;

namespace IXVARO.PstMsgProcessor
{
	/// <summary>
	/// Represents the structure of a Compound File Header (MS-CFB, 2.2).
	/// </summary>
	public class MsgHeader
	{
		public MsgHeader()
		{
			DiFatSectorStart = UInt32.MaxValue - 1;
			FatSectorCount = 0;
			FatSectorLocations = new List<uint>();

			/*Initialize 109 spaces for the DIFAT array so we can assign values later.
			  We can do this here because we know that in the header, FAT array max is always 109;*/
			for (var i = 0; i < 109; i++)
			{
				FatSectorLocations.Add(UInt32.MaxValue);
			}

			MajorVersion = 3;
			MiniSectorShift = 6;
			MiniStreamCutoffSize = 4096;
			SectorShift = 9;
		}

		private MsgHeader(byte[] header)
		{
			MajorVersion = BitConverter.ToUInt16(header, 26);
			SectorShift = BitConverter.ToUInt16(header, 30);
			MiniSectorShift = BitConverter.ToUInt16(header, 32);
			DirectorySectorCount = BitConverter.ToUInt32(header, 40);
			FatSectorCount = BitConverter.ToUInt32(header, 44);
			DirectorySectorStart = BitConverter.ToUInt32(header, 48);
			TransactionSignatureNumber = BitConverter.ToUInt32(header, 52);
			MiniStreamCutoffSize = BitConverter.ToUInt32(header, 56);
			MiniFatSectorStart = BitConverter.ToUInt32(header, 60);
			MiniFatSectorCount = BitConverter.ToUInt32(header, 64);
			DiFatSectorStart = BitConverter.ToUInt32(header, 68);
			DiFatSectorCount = BitConverter.ToUInt32(header, 72);
			FatSectorLocations = new List<uint>();

			// The header DIFAT array always holds 109 entries, starting at offset 76.
			for (var i = 0; i < 109; i++)
			{
				FatSectorLocations.Add(BitConverter.ToUInt32(header, 76 + i * 4));
			}
		}

		public uint DiFatSectorCount { get; set; }

		public uint DiFatSectorStart { get; set; }

		public uint DirectorySectorCount { get; set; }

		public uint DirectorySectorStart { get; set; }

		public uint FatSectorCount { get; private set; }

		public List<uint> FatSectorLocations { get; }

		public ushort MajorVersion { get; set; }

		public uint MiniFatSectorCount { get; set; }

		public uint MiniFatSectorStart { get; set; }

		public ushort MiniSectorShift { get; }

		public uint MiniSectorSize => (uint)(1 << MiniSectorShift);

		public uint MiniStreamCutoffSize { get; }

		public ushort SectorShift { get; set; }

		public uint SectorSize => (uint)(1 << SectorShift);

		public uint TransactionSignatureNumber { get; set; }

		/// <summary>
		/// Create a MsgHeader instance from a 512 byte array.
		/// </summary>
		public static MsgHeader CreateMsgHeader(byte[] header)
		{
			return new MsgHeader(header);
		}

		public void AddFatSectorLocation(uint location)
		{
			// The header holds the first 109; the writer lists the rest in DIFAT sectors.
			if (FatSectorCount < FatSectorLocations.Count)
				FatSectorLocations[(int)FatSectorCount] = location;
			FatSectorCount++;
		}

		/// <summary>
		/// Get this MsgHeader struct as a byte array.
		/// </summary>
		public byte[] GetHeaderBytes()
		{
			var result = new byte[512];

			var headerSignature = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

			// Set header signature
			Array.Copy(headerSignature, result, 8);

			// Set class ID (reserved)
			var clsId = Guid.Empty;
			Array.Copy(clsId.ToByteArray(), 0, result, 8, 16);

			// Set minor version
			Array.Copy(BitConverter.GetBytes((ushort)0x003e), 0, result, 24, 2);

			// Set major version
			Array.Copy(BitConverter.GetBytes(MajorVersion), 0, result, 26, 2);

			// Set byte order
			Array.Copy(BitConverter.GetBytes((ushort)0xfffe), 0, result, 28, 2);

			// Set sector shift
			Array.Copy(BitConverter.GetBytes(SectorShift), 0, result, 30, 2);

			// Set mini sector shift
			Array.Copy(BitConverter.GetBytes(MiniSectorShift), 0, result, 32, 2);

			// Set count of directory sectors
			Array.Copy(BitConverter.GetBytes(DirectorySectorCount), 0, result, 40, 4);

			// Set count of FAT sectors
			Array.Copy(BitConverter.GetBytes(FatSectorCount), 0, result, 44, 4);

			// Set start sector location of the Directory stream
			Array.Copy(BitConverter.GetBytes(DirectorySectorStart), 0, result, 48, 4);

			// Set transaction signature
			Array.Copy(BitConverter.GetBytes(TransactionSignatureNumber), 0, result, 52, 4);

			//Set mini stream cutoff size
			Array.Copy(BitConverter.GetBytes(MiniStreamCutoffSize), 0, result, 56, 4);

			// Set mini FAT sector start location
			Array.Copy(BitConverter.GetBytes(MiniFatSectorStart), 0, result, 60, 4);

			// Set mini FAT sector count
			Array.Copy(BitConverter.GetBytes(MiniFatSectorCount), 0, result, 64, 4);

			// Set DiFAT sector start location
			Array.Copy(BitConverter.GetBytes(DiFatSectorStart), 0, result, 68, 4);

			// Set DiFAT sector count
			Array.Copy(BitConverter.GetBytes(DiFatSectorCount), 0, result, 72, 4);

			// Set FAT array
			var offset = 76;
			foreach (var fatSectorLocation in FatSectorLocations)
			{
				Array.Copy(BitConverter.GetBytes(fatSectorLocation), 0, result, offset, 4);
				offset = offset + 4;
			}

			return result;
		}
	}
}
