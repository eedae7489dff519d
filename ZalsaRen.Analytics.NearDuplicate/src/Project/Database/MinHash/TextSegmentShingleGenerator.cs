/*
 * The window slides one text element at a time, so with a gram length of 3 the string "abcd"
 * yields the bytes of "abc" and "bcd". Input too short for one window comes back whole, as a
 * single segment.
 */
using System.Collections.Generic;
using System.Text;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    /// <summary>
    /// Returns overlapping segments of a string, each made of a fixed number of consecutive
    /// text elements and encoded as UTF-8.
    /// </summary>
    internal class TextSegmentShingleGenerator : ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm.IShingleGenerator
    {
        private readonly int _gramLength;

        public TextSegmentShingleGenerator(int gramLength)
        {
            _gramLength = gramLength;
        }

        public IEnumerable<byte[]> GetSegments(string text)
        {
            // Length counts UTF-16 code units, not text elements, and text must not be null.
            if (text.Length < _gramLength)
                return new[] { Encoding.UTF8.GetBytes(text) };

            var enumerator = System.Globalization.StringInfo.GetTextElementEnumerator(text);
            var queue = new LinkedList<string>();

            // Pre-fills the window with gramLength - 1 elements so that each further element
            // completes one gram. Running out of elements here returns the whole text as one
            // segment.
            for (var i = 0; i < _gramLength - 1; i ++)
            {
                if (!enumerator.MoveNext())
                    return new[] { Encoding.UTF8.GetBytes(text) };
                queue.AddLast(enumerator.GetTextElement());
            }

            // text.Length bounds the gram count, since each remaining element produces at most one
            // gram.
            var elements = new List<byte[]>(text.Length);

            while (enumerator.MoveNext())
            {
                queue.AddLast(enumerator.GetTextElement());

                var whole = string.Join("", queue);

                elements.Add(Encoding.UTF8.GetBytes(whole));

                queue.RemoveFirst();
            }

            return elements;
        }
    }
}
