/*
 * Builds MinHash-style integer fingerprints for text and scores two fingerprints by the share of
 * positions where they agree. The text is cleaned and split into shingles, and each shingle's hash
 * is cut into 32-bit parts, one value set per part. Each block of fingerprint positions draws an
 * XOR mask from a fixed-seed random source and records, per set, the smallest masked value, while
 * all stored hashes are rotated between blocks on a schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Analytics.Common.TextProcessing.Cleaning;
using ZalsaRen.Analytics.NearDuplicate.Collections;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    public class MinHashComparison : IComparisonMethod
    {
        private readonly IHashFunction _hashFunction;
        private readonly ITextCleaner _cleaner;
        private readonly IShingleGenerator _segmenter;
        private readonly int _fingerprintSize;

        public MinHashComparison(ITextCleaner cleaner, IShingleGenerator segmenter, IHashFunction hashFunction, int fingerprintSize)
        {
            if (cleaner == null) 
                throw new ArgumentNullException("cleaner");
            if (segmenter == null)
                throw new ArgumentNullException("segmenter");
            if (hashFunction == null)
                throw new ArgumentNullException("hashFunction");

            _cleaner = cleaner;
            _segmenter = segmenter;
            _hashFunction = hashFunction;
            _fingerprintSize = fingerprintSize;
        }

        public int[] GetFingerprint(string input)
        {
            int[] fingerprint = new int[_fingerprintSize];
            string inputString = _cleaner.Clean(input);
            // Each 4 bytes of hash output feed one position within a block, so a 16-byte hash
            // gives 4 positions per block; the fingerprint size must be a multiple of this, or the
            // writes run past the array.
            int hashesPerRotation = _hashFunction.Width/4;
            IEnumerable<byte[]> shingles = _segmenter.GetSegments(inputString);
            uint[][] baseHashes = GetBaseHashSets(shingles);
            // The fixed seed makes every call draw the same masks, which is what lets fingerprints
            // of different texts be compared position by position.
            Random rand = new Random(1234);
            byte[] hashBytes = new byte[4];

            // Example: size 128 with 4 hashes per block gives 128/128 = 1, so the check below
            // holds for every block and the hashes rotate before each one.
            int rotateEvery = Math.Max(_fingerprintSize / (32 * hashesPerRotation), 1);
            
            for (int i = 0; i < _fingerprintSize; i += hashesPerRotation)
            {
                rand.NextBytes(hashBytes);
                uint xorValue = BitConverter.ToUInt32(hashBytes, 0);

                if ((i + 1) % rotateEvery == 0)
                {
                    // Rotation rewrites the stored hashes in place, so its effect builds up over
                    // later blocks.
                    RotateHashes(baseHashes);
                }
                
                for (int j = 0; j < hashesPerRotation; j++)
                {
                    uint[] hashes = baseHashes[j];
                    // A set with no values leaves uint.MaxValue here, which the int cast stores as
                    // -1.
                    uint minValue = uint.MaxValue;
                    for (int k = 0; k < hashes.Length; k++)
                    {
                        uint t = hashes[k] ^ xorValue;
                        if (t < minValue)
                            minValue = t;
                    }
                    fingerprint[i + j] = (int) minValue;
                }
            }

            return fingerprint;
        }

        private void RotateHashes(uint[][] baseHashes)
        {
            foreach (uint[] hashSet in baseHashes)
            {
                for (int j = 0; j < hashSet.Length; j++)
                {
                    uint original = hashSet[j];
                    uint rotated = original << 1 | original >> (32-1);
                    hashSet[j] = rotated;
                }
            }
        }

        private uint[][] GetBaseHashSets(IEnumerable<byte[]> grams)
        {
            int expectedHashCount = _hashFunction.Width/4;
            UInt32LinearProbeSet[] baseSets = Enumerable.Range(1, expectedHashCount).Select(i => new UInt32LinearProbeSet(100)).ToArray();
            
            foreach (byte[] gram in grams)
            {
                // The hash function must return at least Width bytes, since Width/4 consecutive
                // 4-byte slices are read from its result.
                byte[] baseHashcode = _hashFunction.GetHashCode(gram, 0);
                for (int i = 0; i < expectedHashCount; i++)
                {
                    int start = i*4;
                    uint hash = BitConverter.ToUInt32(baseHashcode, start);
                    baseSets[i].Add(hash);
                }
            }

            return baseSets.Select(x => x.ToArray()).ToArray();
        }

        public float Compare(int[] hash1, int[] hash2)
        {
            int agree = 0;
            int len = hash1.Length;
            for (int i = 0; i < len; i++)
            {
                if (hash1[i] == hash2[i])
                    agree++;
            }
            // hash2 must be at least as long as hash1; two empty fingerprints give 0/0, which
            // float division turns into NaN.
            return (float)agree/len;
        }
    }
}
