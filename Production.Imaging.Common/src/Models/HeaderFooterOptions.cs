/*
 * Holds four optional text lines, a font and a resize flag, serialized as JSON.
 * IncrementBatesNumber advances page numbers once per distinct PageNumber object, so a counter
 * shared by several lines steps only once per call.
 */
using Newtonsoft.Json;
using Production.Imaging.Common.Serializers;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Production.Imaging.Common.Models
{
    public class HeaderFooterOptions : SerializerBase
    {
        [JsonProperty]
        public TextLine Header
        {
            get; private set;
        }
        [JsonProperty]
        public TextLine Footer
        {
            get; private set;
        }
        [JsonProperty]
        public TextLine Left
        {
            get; private set;
        }
        [JsonProperty]
        public TextLine Right
        {
            get; private set;
        }

        [JsonProperty]
        public bool ResizeImage { get; private set; }

        [JsonProperty]
        public Font Font { get; set; }

        public HeaderFooterOptions(TextLine header,
            TextLine footer,
            TextLine left,
            TextLine right,
            bool resizeImage = false)
        {
            Header = header;
            Footer = footer;
            Left = left;
            Right = right;
            ResizeImage = resizeImage;
            // Arial 12 is the starting font; the public setter lets callers replace it.
            Font = new Font("Arial", 12);
        }

        internal void IncrementBatesNumber()
        {
            // Distinct keeps the first line per PageNumber in Header, Footer, Left, Right order,
            // and only that line gets its text refreshed. Example: Header and Footer share a
            // counter at 5; Header shows 5, the counter moves to 6, Footer's text is left as it
            // was.
            var distinctBatesNumbers = new List<TextLine>
            {
                Header,Footer,Left,Right
            }.Distinct(new TextLineBatesEqualityComparer());
            
            // Null lines and lines without Bates all compare equal and collapse into one entry,
            // which this filter then drops.
            foreach (var l in distinctBatesNumbers.Where( l => l?.Bates != null))
                {
                    l.IncrementBatesNumber();
                }
        }

        private class TextLineBatesEqualityComparer : IEqualityComparer<TextLine>
        {
            public bool Equals(TextLine x, TextLine y)
            {
                return x?.Bates == y?.Bates;
            }

            /// <summary>
            /// The constant hash puts every line in one bucket, so Equals alone decides; it
            /// compares PageNumber references, since PageNumber does not override equality.
            /// </summary>
            public int GetHashCode(TextLine obj)
            {
                return 0;
            }
        }
    }
}
