using Newtonsoft.Json;
using Production.Imaging.Common.Serializers;
using System;

namespace Production.Imaging.Common.Models
{
    /// <summary>
    /// One line of left, center and right text, any part of which may be replaced by a Bates
    /// number.
    /// </summary>
    public class TextLine
    {
        [Flags]
        public enum BatesPositions {
            /// <summary>
            /// Bit flags, so several positions can be combined and get the same number.
            /// </summary>
            Left=1<<1,
            Center=1<<2,
            Right=1<<3
        }


        /// <summary>
        /// Zero when set by a constructor that takes no positions; then IncrementBatesNumber writes
        /// no text but still advances Bates.
        /// </summary>
        readonly TextLine.BatesPositions _batesPositions;

        /// <summary>
        /// Left optional string
        /// </summary>
        [JsonProperty]
        public string Left {get;private set; }

        /// <summary>
        /// Center optional string
        /// </summary>
        [JsonProperty]
        public string Center {get;private set; }

        /// <summary>
        /// right optional string
        /// </summary>
        [JsonProperty]
        public string Right { get;private set; }

        /// <summary>
        /// Bates instance if any
        /// </summary>
        [JsonProperty]
        public PageNumber Bates { get; }

        /// <summary>
        /// returns true if we have a bates instance
        /// </summary>
        [JsonProperty]
        public bool HasBatesNumber => Bates != null;

        /// <summary>
        /// gets true if left and center and right are null or empty
        /// when Bates is present means left,center and right will be bates.
        /// </summary>
        [JsonProperty]
        public bool IsEmpty => string.IsNullOrEmpty(Left) && string.IsNullOrEmpty(Center) && string.IsNullOrEmpty(Right);

        /// <summary>
        /// Empty line with no Bates.
        /// </summary>
        public TextLine()
        {
        }

        private TextLine(string left, string center, string right,PageNumber bates)
        {
            Left = left;
            Center = center;
            Right = right;
            Bates = bates;
        }

        /// <summary>
        /// Initializes a new instance of the TextLine class
        /// </summary>
        /// <param name="left">optional left</param>
        /// <param name="center">optional center</param>
        /// <param name="right">optional right</param>
        public TextLine(string left, string center, string right) : this(left, center, right, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TextLine class
        /// </summary>
        /// <param name="batesLeft">Bates instance and positioned on the left</param>
        /// <param name="center">optional center</param>
        /// <param name="right">optional right</param>
        public TextLine(PageNumber batesLeft, string center, string right) : this(null, center, right, batesLeft)
        {
            _batesPositions = TextLine.BatesPositions.Left;
        }

        /// <summary>
        /// Initializes a new instance of the TextLine class
        /// </summary>
        /// <param name="left">optional left</param>
        /// <param name="batesCenter">Bates instance and positioned on the center</param>
        /// <param name="right">optional right</param>
        public TextLine(string left, PageNumber batesCenter, string right) : this(left, null, right, batesCenter)
        {
            _batesPositions = TextLine.BatesPositions.Center;
        }

        /// <summary>
        /// Initializes a new instance of the TextLine class
        /// </summary>
        /// <param name="left">optional left</param>
        /// <param name="center">optional center</param>
        /// <param name="batesRight">Bates instance and positioned on the right</param>
        public TextLine(string left, string center, PageNumber batesRight) : this(left, center, null, batesRight)
        {
            _batesPositions = TextLine.BatesPositions.Right;
        }

        /// <summary>
        /// Initializes a new instance of the TextLine class
        /// </summary>
        /// <param name="bates">Bates instance</param>
        /// <param name="positions">positions where the number gets imposed, if more than one position present same number will be in both positions</param>
        public TextLine(PageNumber bates, BatesPositions positions) : this(null, null, null, bates)
        {
            _batesPositions = positions;
        }

        /// <summary>
        /// Initializes a new instance of the TextLine class
        /// </summary>
        /// <param name="left">optional left</param>
        /// <param name="center">optional center</param>
        /// <param name="right">optional right</param>
        /// <param name="bates">Bates instance</param>
        /// <param name="positions">positions where the number gets imposed, if more than one position present same number will be in both positions</param>
        public TextLine(PageNumber bates, BatesPositions positions,string left, string center,string right) : this(left, center, right, bates)
        {
            _batesPositions = positions;
        }


        /// <summary>
        /// Writes the current number into each flagged slot, then advances, so the first page shows
        /// the start value.
        /// </summary>
        internal void IncrementBatesNumber()
        {
            if (!HasBatesNumber)
                return;

            // A flagged slot overwrites any text given for it.
            if ((_batesPositions & TextLine.BatesPositions.Left) == TextLine.BatesPositions.Left)
                Left = Bates.ToString();

            if ((_batesPositions & TextLine.BatesPositions.Center) == TextLine.BatesPositions.Center)
                Center = Bates.ToString();

            if ((_batesPositions & TextLine.BatesPositions.Right) == TextLine.BatesPositions.Right)
                Right = Bates.ToString();

            Bates.IncrementValue();
        }
    }
}
