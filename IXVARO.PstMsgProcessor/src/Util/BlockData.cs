/*
 * Splits a block into a header, a run of allocations and a trailing page map, or rebuilds one from
 * those parts. Instances are read-only after construction. GetAllBytes puts the pieces back
 * together: header first, then the allocations placed right after it, then the map at IbHnpm.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.PstMsgProcessor.Util
{
	public class BlockData
	{
		private readonly byte[] _header;
		private readonly byte[] _hnPageMap;

		public BlockData(byte[] data)
		{
			TotalSize = data.Length;
			AllocationsSize = 0;

			IbHnpm = BitConverter.ToUInt16(data, 0);
			// The first ushort of the block is the offset of the page map. The map begins with
			// CAlloc and CFree, followed by CAlloc + 1 ushort offsets, which gives the map length
			// (CAlloc + 1) * 2 + 4.
			CAlloc = BitConverter.ToUInt16(data, IbHnpm);
			CFree = BitConverter.ToUInt16(data, IbHnpm + 2);
			_hnPageMap = new byte[(CAlloc + 1) * 2 + 4];
			Array.Copy(data, IbHnpm, _hnPageMap, 0, _hnPageMap.Length);

			AllocPositions = new List<ushort>();
			Allocations = new List<byte[]>();

			for (var i = 0; i <= CAlloc; i++)
			{
				AllocPositions.Add(BitConverter.ToUInt16(_hnPageMap, 4 + i * 2));
				if (i == 0)
				{
					// The first offset marks where the allocations start, so the bytes before it
					// form the header.
					_header = new byte[AllocPositions[0]];
					Array.Copy(data, _header, AllocPositions[0]);
				}
				else
				{
					// Each allocation runs from the previous offset to this one. For example,
					// offsets 12, 20 and 30 give a 12-byte header and allocations of 8 and 10
					// bytes.
					var size = AllocPositions[i] - AllocPositions[i - 1];
					var alloc = new byte[size];
					Array.Copy(data, AllocPositions[i - 1], alloc, 0, size);
					Allocations.Add(alloc);
					AllocationsSize += size;
				}
			}
		}

		public BlockData(byte[] header, List<byte[]> allocations, List<ushort> allocPositions, ushort cFree)
		{
			_header = header;
			// The 4 covers the CAlloc and CFree fields of the map. An odd total gets one padding
			// byte, and then 2 bytes are added for each position.
			TotalSize = header.Length + 4;
			Allocations = allocations;
			AllocPositions = allocPositions;
			CAlloc = (ushort)allocations.Count;
			CFree = cFree;
			IbHnpm = BitConverter.ToUInt16(header, 0);
			_hnPageMap = new byte[allocPositions.Count * 2 + 4];

			Array.Copy(BitConverter.GetBytes(CAlloc), _hnPageMap, 2);
			Array.Copy(BitConverter.GetBytes(CFree), 0, _hnPageMap, 2, 2);
			foreach (byte[] allocation in allocations)
			{
				AllocationsSize += allocation.Length;
			}
			TotalSize += AllocationsSize;
			if (TotalSize % 2 == 1)
			{
				TotalSize++; //Padding byte.
			}

			for (var i = 0; i < allocPositions.Count; i++)
			{
				Array.Copy(BitConverter.GetBytes(allocPositions[i]), 0, _hnPageMap, i * 2 + 4, 2);
				TotalSize += 2;
			}
		}

		public List<byte[]> Allocations { get; }

		public long AllocationsSize { get; }

		public List<ushort> AllocPositions { get; }

		public ushort CAlloc { get; }

		public ushort CFree { get; }

		public ushort IbHnpm { get; }

		public long TotalSize { get; }

		public byte[] GetAllBytes()
		{
			// Assumes IbHnpm is at least the header length plus AllocationsSize. Otherwise the map
			// copy overwrites allocation bytes, or the data copy runs past the array.
			var retVal = new byte[IbHnpm + _hnPageMap.Length];
			Array.Copy(_header, retVal, _header.Length);
			Array.Copy(GetDataBytes(), 0, retVal, _header.Length, AllocationsSize);
			Array.Copy(_hnPageMap, 0, retVal, IbHnpm, _hnPageMap.Length);
			return retVal;
		}

		public byte[] GetDataBytes()
		{
			var index = 0;
			var retVal = new byte[AllocationsSize];
			foreach (var alloc in Allocations)
			{
				Array.Copy(alloc, 0, retVal, index, alloc.Length);
				index += alloc.Length;
			}
			return retVal;
		}

		public byte[] GetHeaderBytes()
		{
			return _header;
		}

		public byte[] GetHnPageMapBytes()
		{
			return _hnPageMap;
		}
	}
}
