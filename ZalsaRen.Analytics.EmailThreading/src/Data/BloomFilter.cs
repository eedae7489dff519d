/*
 * Keeps a fixed 2^25-bit Bloom filter for membership tests on strings, byte arrays and IBloomable
 * objects. Every Add and Test hashes its input with MD5, takes five bit positions from the 16-byte
 * digest, then sets or checks those five bits. A false result from Test means the value was never
 * added, while a true result may be a false positive. Bits are never cleared.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace ZalsaRen.Analytics.EmailThreading.Data {
    public class BloomFilter {
        /// <summary>
        /// 33,554,432 bits, which is 4 MiB. Every key produced by GetKeys lies in 0..FilterSize-1.
        /// </summary>
        private const int FilterSize = (1 << 25);
        private readonly BitArray _data = new BitArray(FilterSize);

        public bool Test(IBloomable obj) {
            return Test(obj.GetBloomString());
        }

        public bool Test(String str) {
            return Test(GetKeys(GetMd5Hash(str)));
        }

        public bool Test(byte[] data) {
            return Test(GetKeys(GetMd5Hash(data)));
        }

        private bool Test(KeySet keys) {
            // All five bits must be set for a hit, and the && stops at the first clear bit.
            return _data[keys.A] && _data[keys.B] && _data[keys.C] && _data[keys.D] &&
                   _data[keys.E];
        }

        public void Add(IBloomable obj) {
            Add(obj.GetBloomString());
        }

        public void Add(String str) {
            Add(GetKeys(GetMd5Hash(str)));
        }

        public void Add(byte[] data) {
            Add(GetKeys(GetMd5Hash(data)));
        }

        private void Add(KeySet keys) {
            _data[keys.A] = true;
            _data[keys.B] = true;
            _data[keys.C] = true;
            _data[keys.D] = true;
            _data[keys.E] = true;
        }

        /// <summary>
        /// Strings are hashed as UTF-16 bytes, so a string and the ASCII bytes of the same text
        /// land on different bits.
        /// </summary>
        private static byte[] GetMd5Hash(string str) {
            return GetMd5Hash(Encoding.Unicode.GetBytes(str));
        }

        private static byte[] GetMd5Hash(byte[] data) {
            var md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(data);
        }

        /// <summary>
        /// Reads overlapping 32-bit words at offsets 0, 3, 6, 9 and 12, the last one covering
        /// digest bytes 12..15. From each word it keeps a 25-bit window (bits 0-24, 1-25, 2-26,
        /// 3-27 and 4-28), shifted down to start at bit 0. Every mask sits below the sign bit, so
        /// the cast to int never yields a negative index.
        /// </summary>
        private static KeySet GetKeys(byte[] hash) {
            return new KeySet(
                (int)BitConverter.ToUInt32(hash, 0) & 0x1FFFFFF,
                ((int)BitConverter.ToUInt32(hash, 3) & 0x3FFFFFE) >> 1,
                ((int)BitConverter.ToUInt32(hash, 6) & 0x7FFFFFC) >> 2,
                ((int)BitConverter.ToUInt32(hash, 9) & 0xFFFFFF8) >> 3,
                ((int)BitConverter.ToUInt32(hash, 12) & 0x1FFFFFF0) >> 4
                );
        }

        private struct KeySet {
            public readonly int A;
            public readonly int B;
            public readonly int C;
            public readonly int D;
            public readonly int E;

            public KeySet(int a, int b, int c, int d, int e) {
                A = a;
                B = b;
                C = c;
                D = d;
                E = e;
            }
        }
    }
}
