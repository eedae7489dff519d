using System;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    public partial class Murmur3
    {
        /// <summary>
        /// This is both the block width and the output length: two 64-bit words.
        /// </summary>
        private const int BlockSize = 16;

        /// <summary>
        /// MurmurHash3 x64 128-bit: h1 then h2, each written little-endian, 16 bytes in all.
        /// </summary>
        public byte[] GetHashCode(byte[] data, int seed)
        {
            // The seed fills both halves. A negative seed is reinterpreted as a uint first, so -1
            // becomes 4294967295.
            var hash = new Hash((uint)seed, (uint)seed);
            int cursor = 0;

            // Only whole 16-byte blocks are processed here. The 0 to 15 leftover bytes go to
            // ProcessRemainingBytes. A null array throws at Length.
            for (; cursor + BlockSize <= data.Length; cursor += BlockSize)
            {
                hash = ProcessBlock(data, cursor, hash);
            }

            hash = ProcessRemainingBytes(data, cursor, hash);

            // The total length in bytes is folded into both halves, not the block count.
            ulong length = (ulong)data.Length;
            hash.h1 ^= length;
            hash.h2 ^= length;

            hash.h1 += hash.h2;
            hash.h2 += hash.h1;

            hash.h1 = MixFinal(hash.h1);
            hash.h2 = MixFinal(hash.h2);

            hash.h1 += hash.h2;
            hash.h2 += hash.h1;

            var result = new byte[BlockSize];
            Buffer.BlockCopy(ToLittleEndian(hash.h1), 0, result, 0, 8);
            Buffer.BlockCopy(ToLittleEndian(hash.h2), 0, result, 8, 8);
            return result;
        }

        private static Hash ProcessBlock(byte[] data, int cursor, Hash hash)
        {
            ulong k1 = ReadUInt64(data, cursor);
            ulong k2 = ReadUInt64(data, cursor + 8);

            k1 *= C1;
            k1 = RotateLeft(k1, 31);
            k1 *= C2;
            hash.h1 ^= k1;

            hash.h1 = RotateLeft(hash.h1, 27);
            hash.h1 += hash.h2;
            hash.h1 = hash.h1 * 5 + 0x52dce729;

            k2 *= C2;
            k2 = RotateLeft(k2, 33);
            k2 *= C1;
            hash.h2 ^= k2;

            hash.h2 = RotateLeft(hash.h2, 31);
            hash.h2 += hash.h1;
            hash.h2 = hash.h2 * 5 + 0x38495ab5;

            return hash;
        }

        private static ulong ReadUInt64(byte[] data, int start)
        {
            ulong value = 0;
            // Bytes are read little-endian whatever the platform. For example, bytes 01 02 03 04
            // 05 06 07 08 read as 0x0807060504030201.
            for (int i = 7; i >= 0; i--)
            {
                value = (value << 8) | data[start + i];
            }
            return value;
        }

        private static byte[] ToLittleEndian(ulong value)
        {
            var bytes = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                bytes[i] = (byte)(value >> (8 * i));
            }
            return bytes;
        }
    }
}
