/*
 * Splits text into a sequence of byte-array segments.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    public interface IShingleGenerator
    {
        IEnumerable<byte[]> GetSegments(string text);
    }
}
