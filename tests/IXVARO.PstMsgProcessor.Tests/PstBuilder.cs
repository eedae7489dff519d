using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.PstMsgProcessor;

namespace IXVARO.PstMsgProcessor.Tests
{
    /// <summary>
    /// Lays out a small Unicode PST (MS-PST): header, one NBT leaf page, one BBT leaf page and one
    /// heap-on-node property context per node, blocks encoded with NDB_CRYPT_PERMUTE when asked.
    /// </summary>
    internal sealed class PstBuilder
    {
        /// <summary>
        /// One block per node. Parent is the parent nid stored in the NBT entry.
        /// </summary>
        private readonly List<(uint Nid, uint Parent, byte[] Block)> _nodes = new List<(uint, uint, byte[])>();

        public bool Permute { get; set; }

        public void AddNode(uint nid, uint parentNid, params (ushort Id, PropertyType Type, object Value)[] properties)
        {
            _nodes.Add((nid, parentNid, PropertyContext(properties)));
        }

        public byte[] Build()
        {
            // The first 2048 bytes hold the header and the two pages, so blocks start at 2048.
            const int nbtAt = 1024, bbtAt = 1536;
            var file = new MemoryStream();
            file.Write(new byte[2048], 0, 2048);
            var nbt = new byte[512];
            var bbt = new byte[512];
            // BIDs run 4, 8, 12, …, so their two low bits stay clear.
            ulong bid = 4;
            var i = 0;
            // NBT and BBT leaf entries are written in key order, sorted by nid here, which also
            // keeps the bids ascending.
            foreach (var node in _nodes.OrderBy(n => n.Nid))
            {
                // Encoding is applied before sizing, so the recorded length is the encoded length,
                // which equals the plain length.
                var data = Permute ? node.Block.Select(b => PermuteEncode[b]).ToArray() : node.Block;
                var position = file.Length;
                // Data plus a 16-byte trailer, rounded up to 64 bytes. For example, 100 bytes
                // gives 116, which rounds up to 128.
                var size = (data.Length + 16 + 63) / 64 * 64;
                var block = new byte[size];
                data.CopyTo(block, 0);
                BitConverter.GetBytes((ushort)data.Length).CopyTo(block, size - 16);
                BitConverter.GetBytes(bid).CopyTo(block, size - 8);
                file.Write(block, 0, block.Length);

                // NBT entries are 32 bytes: nid, bid, a zero sub-node bid, then the parent at 24.
                BitConverter.GetBytes((ulong)node.Nid).CopyTo(nbt, i * 32);
                BitConverter.GetBytes(bid).CopyTo(nbt, i * 32 + 8);
                BitConverter.GetBytes(node.Parent).CopyTo(nbt, i * 32 + 24);

                // BBT entries are 24 bytes: bid, file offset, length at 16, and a reference count
                // of 1 at 18.
                BitConverter.GetBytes(bid).CopyTo(bbt, i * 24);
                BitConverter.GetBytes((ulong)position).CopyTo(bbt, i * 24 + 8);
                BitConverter.GetBytes((ushort)data.Length).CopyTo(bbt, i * 24 + 16);
                BitConverter.GetBytes((ushort)1).CopyTo(bbt, i * 24 + 18);
                bid += 4;
                i++;
            }

            // The entry area ends at 488, so an NBT page holds at most 15 nodes (488 / 32). More
            // would run into the trailer.
            Trailer(nbt, i, 32, 0x81);
            Trailer(bbt, i, 24, 0x80);
            var bytes = file.ToArray();
            Encoding.ASCII.GetBytes("!BDN").CopyTo(bytes, 0);
            // The tests expect FileType.Unicode from this version value.
            BitConverter.GetBytes((ushort)23).CopyTo(bytes, 10);
            // 1 is read back as EncryptionType.Compressible, and 0 as None.
            bytes[513] = (byte)(Permute ? 1 : 0);
            // Each root reference is a bid followed by an offset. Only the offset is set, and the
            // bid stays zero.
            BitConverter.GetBytes((ulong)nbtAt).CopyTo(bytes, 0xD8 + 8);
            BitConverter.GetBytes((ulong)bbtAt).CopyTo(bytes, 0xE8 + 8);
            nbt.CopyTo(bytes, nbtAt);
            bbt.CopyTo(bytes, bbtAt);
            return bytes;
        }

        private static void Trailer(byte[] page, int count, int entrySize, byte pageType)
        {
            page[488] = (byte)count;
            page[489] = (byte)(488 / entrySize);
            page[490] = (byte)entrySize;
            page[496] = pageType;
            page[497] = pageType;
        }

        /// <summary>
        /// A heap whose first allocation is the BTH header, the second the BTH leaf records and the
        /// rest the values too big to sit inline.
        /// </summary>
        private static byte[] PropertyContext((ushort Id, PropertyType Type, object Value)[] properties)
        {
            // Slot 1 is filled after the loop, once all records are known.
            var allocations = new List<byte[]> { new byte[8], null };
            var records = new MemoryStream();
            // BTH leaf records are kept sorted by property id.
            foreach (var p in properties.OrderBy(p => p.Id))
            {
                uint value;
                switch (p.Value)
                {
                    // Only int and bool values sit inline in the record. Other types go to the
                    // heap.
                    case int n: value = (uint)n; break;
                    case bool b: value = b ? 1u : 0u; break;
                    default:
                        allocations.Add(Bytes(p.Value));
                        // The allocation just added is number Count (1-based), and its heap id is
                        // Count << 5. The third allocation gets 0x60.
                        value = (uint)(allocations.Count << 5);
                        break;
                }

                records.Write(BitConverter.GetBytes(p.Id), 0, 2);
                records.Write(BitConverter.GetBytes((ushort)p.Type), 0, 2);
                records.Write(BitConverter.GetBytes(value), 0, 4);
            }

            allocations[0][0] = 0xB5;
            // Key size 2 and value size 6 match the records: a 2-byte id, then a 2-byte type and a
            // 4-byte value.
            allocations[0][1] = 2;
            allocations[0][2] = 6;
            // 0x40 is the heap id of allocation 2, the records.
            BitConverter.GetBytes(0x40u).CopyTo(allocations[0], 4);
            allocations[1] = records.ToArray();

            var heap = new MemoryStream();
            heap.Write(new byte[12], 0, 12);
            // Offsets hold each allocation's start plus the final end, so there is one more entry
            // than allocations. With an 8-byte header and three records, they are 12, 20, 44.
            var offsets = new List<ushort> { 12 };
            foreach (var allocation in allocations)
            {
                heap.Write(allocation, 0, allocation.Length);
                offsets.Add((ushort)heap.Length);
            }

            // Padding to an even length keeps the page map 2-byte aligned.
            if (heap.Length % 2 == 1)
                heap.WriteByte(0);
            var pageMap = (ushort)heap.Length;
            heap.Write(BitConverter.GetBytes((ushort)allocations.Count), 0, 2);
            heap.Write(new byte[2], 0, 2);
            foreach (var offset in offsets)
                heap.Write(BitConverter.GetBytes(offset), 0, 2);

            var result = heap.ToArray();
            // The page map's offset goes in the first two bytes of the heap.
            BitConverter.GetBytes(pageMap).CopyTo(result, 0);
            result[2] = 0xEC;
            result[3] = 0xBC;
            // 0x20 is the heap id of allocation 1, the BTH header.
            BitConverter.GetBytes(0x20u).CopyTo(result, 4);
            return result;
        }

        private static byte[] Bytes(object value)
        {
            switch (value)
            {
                case string s: return Encoding.Unicode.GetBytes(s);
                case DateTime d: return BitConverter.GetBytes(d.ToFileTimeUtc());
                // Any type other than string or DateTime must be a byte[]. Others throw
                // InvalidCastException here.
                default: return (byte[])value;
            }
        }

        // mpbbR of MS-PST 5.1, the inverse of the decoding table.
        private static readonly byte[] PermuteEncode = BuildPermuteEncode();

        private static byte[] BuildPermuteEncode()
        {
            var identity = Enumerable.Range(0, 256).Select(n => (byte)n).ToArray();
            // Decoding the identity bytes yields the decode table, as long as the decoding works
            // byte by byte and does not depend on position.
            var decoded = Calculations.DecryptData(EncryptionType.Compressible, identity, 0);
            var encode = new byte[256];
            for (var n = 0; n < 256; n++)
                encode[decoded[n]] = (byte)n;
            return encode;
        }
    }
}
