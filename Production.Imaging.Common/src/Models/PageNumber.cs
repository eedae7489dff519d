/*
 * Counter rendered as prefix, zero-padded number and suffix, used as a TextLine's Bates value.
 * TextLine reads ToString before calling IncrementValue, so each page shows the current number and
 * the next page gets one higher.
 */
using Newtonsoft.Json;
using Production.Imaging.Common.Serializers;
using System;

namespace Production.Imaging.Common.Models
{
    public class PageNumber
    {
        /// <summary>
        /// Optional prefix 
        /// </summary>
        [JsonProperty]
        public string Prefix { get; private set; }

        /// <summary>
        /// Padding
        /// <remarks>Leading zeros</remarks>
        /// </summary>
        [JsonProperty]
        public int Padding { get; private set; }

        /// <summary>
        /// Number
        /// </summary>
        [JsonProperty]
        public UInt64 Number { get; private set; }

        /// <summary>
        /// Optional suffix
        /// </summary>
        [JsonProperty]
        public string Suffix { get; private set; }

        public PageNumber(string prefix, int padding, UInt64 startValue, string suffix)
        {
            Prefix = prefix;
            Padding = padding;
            Number = startValue;
            Suffix = suffix;
        }

        public void IncrementValue()
        {
            Number++;
        }

        public override string ToString()
        {
            // Example: prefix "ABC", padding 6, number 42, suffix "-X" gives "ABC000042-X"; longer
            // numbers are not cut, zero padding adds nothing, negative padding makes PadLeft
            // throw.
            return Prefix+ Number.ToString().PadLeft(Padding, '0') + Suffix;
        }
    }
}
