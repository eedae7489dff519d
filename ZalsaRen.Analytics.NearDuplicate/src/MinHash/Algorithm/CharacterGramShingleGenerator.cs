/*
 * Splits text into overlapping windows of a fixed number of characters, cut from its UTF-16 bytes
 * and moving one character, two bytes, at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    internal class CharacterGramShingleGenerator : IShingleGenerator
    {
        private readonly int _bytesPerShingle;
        private readonly int _shingleSize;

        public CharacterGramShingleGenerator(int shingleSize)
        {
            _shingleSize = shingleSize;
            _bytesPerShingle = shingleSize*2;
        }

        #region Implementation of IShingleGenerator

        public IEnumerable<byte[]> GetSegments(string text)
        {
            byte[] textData = Encoding.Unicode.GetBytes(text);

            // Text shorter than one shingle comes back whole as a single segment, so even empty
            // text yields one empty array.
            if (textData.Length < _bytesPerShingle)
            {
                yield return textData;
                yield break;
            }

            // Example: "abcd" with size 2 gives 8 bytes and windows at bytes 0 and 2, that is "ab"
            // and "bc"; text exactly one shingle long yields nothing.
            for (int i = 0; i < textData.Length - _bytesPerShingle; i += 2)
            {
                byte[] shingle = new byte[_bytesPerShingle];
                Buffer.BlockCopy(textData, i, shingle, 0, _bytesPerShingle);
                yield return shingle;
            }
        }

        #endregion
    }
}
