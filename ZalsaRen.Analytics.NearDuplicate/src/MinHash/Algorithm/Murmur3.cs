/*
 * Holds the constants and helper steps of a 128-bit MurmurHash3: two multiplication constants, a
 * 64-bit left rotation, a tail step that folds in the last 1 to 15 bytes, and the 64-bit
 * finalization mix. State moves between steps as a Hash struct holding two 64-bit halves, passed
 * and returned by value.
 */
namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    public partial class Murmur3 : IHashFunction
    {
        #region Consts

        private const ulong C1 = 0x87c37b91114253d5L;
        private const ulong C2 = 0x4cf5ad432745937fL;

        #endregion

        /// <summary>
        /// Width is counted in bytes; 16 bytes is the 128-bit output.
        /// </summary>
        public int Width
        {
            get { return 16; }
        }

        private static ulong RotateLeft(ulong value, int bits)
        {
            return (value << bits) | (value >> (64 - bits));
        }

        /// <summary>
        /// Because Hash is a struct, ProcessRemainingBytes works on a copy, so callers must use its
        /// returned value to see the tail mixed in.
        /// </summary>
        struct Hash
        {
            public ulong h1;
            public ulong h2;

            public Hash(ulong val1, ulong val2)
            {
                this.h1 = val1;
                this.h2 = val2;
            }
        }

        /// <summary>
        /// Bytes from cursor on are read little-endian: offsets 8 to 14 build k2 and offsets 0 to 7
        /// build k1, each case falling through to the lower ones. Example: 3 remaining bytes b0,
        /// b1, b2 give k1 = b2&lt;&lt;16 ^ b1&lt;&lt;8 ^ b0, mixed into h1 only; 0 or 16 or more
        /// remaining bytes match no case and leave the hash unchanged.
        /// </summary>
        private static Hash ProcessRemainingBytes(byte[] data, int cursor, Hash hash)
        {
            ulong k1 = 0;
            ulong k2 = 0;

            // switch fall-through is by design.
            switch (data.Length - cursor)
            {
                case 15:
                    k2 ^= (ulong) data[cursor + 14] << 48;

                    goto case 14;

                case 14:
                    k2 ^= (ulong) data[cursor + 13] << 40;

                    goto case 13;

                case 13:
                    k2 ^= (ulong) data[cursor + 12] << 32;

                    goto case 12;

                case 12:
                    k2 ^= (ulong) data[cursor + 11] << 24;

                    goto case 11;

                case 11:
                    k2 ^= (ulong) data[cursor + 10] << 16;

                    goto case 10;

                case 10:
                    k2 ^= (ulong) data[cursor + 9] << 8;

                    goto case 9;

                // k2 is mixed into h2 only after all of its bytes, offsets 8 and up, have been
                // folded in.
                case 9:
                    k2 ^= (ulong) data[cursor + 8];

                    k2 *= C2;
                    k2 = RotateLeft(k2, 33);
                    k2 *= C1;
                    hash.h2 ^= k2;

                    goto case 8;

                case 8:
                    k1 ^= (ulong) data[cursor + 7] << 56;

                    goto case 7;

                case 7:
                    k1 ^= (ulong) data[cursor + 6] << 48;

                    goto case 6;

                case 6:
                    k1 ^= (ulong) data[cursor + 5] << 40;

                    goto case 5;

                case 5:
                    k1 ^= (ulong) data[cursor + 4] << 32;

                    goto case 4;

                case 4:
                    k1 ^= (ulong) data[cursor + 3] << 24;

                    goto case 3;

                case 3:
                    k1 ^= (ulong) data[cursor + 2] << 16;

                    goto case 2;

                case 2:
                    k1 ^= (ulong) data[cursor + 1] << 8;

                    goto case 1;

                case 1:
                    k1 ^= (ulong) data[cursor];
                    k1 *= C1;
                    k1 = RotateLeft(k1, 31);
                    k1 *= C2;
                    hash.h1 ^= k1;
                    break;
            }

            return hash;
        }

        private static ulong MixFinal(ulong k)
        {
            // avalanche bits

            k ^= k >> 33;
            k *= 0xff51afd7ed558ccdL;
            k ^= k >> 33;
            k *= 0xc4ceb9fe1a85ec53L;
            k ^= k >> 33;

            return k;
        }
    }
}
