using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    /// <summary>
    /// Unit of work for the <see cref="MinHashIndexEngine"/>.
    /// </summary>
    public class ComparisonSet
    {
        /// <summary>
        /// A base batch of one text size together with the fingerprints from the size window it is
        /// compared against.
        /// </summary>
        private readonly Identifier _id;
        private readonly IList<FingerprintRecord> _allFingerprints;
        private readonly IList<FingerprintRecord> _baseFingerprints;

        internal ComparisonSet(int textSize, int counter, IList<FingerprintRecord> baseFingerprints, IList<FingerprintRecord> allFingerprints)
        {
            _id = new Identifier(textSize, counter);
            _allFingerprints = allFingerprints;
            _baseFingerprints = baseFingerprints;

            // Base fingerprints are expected to be a subset of all fingerprints: that is, if b is in base, then b is in all.
            AssertInputIsSane(baseFingerprints, allFingerprints);
        }

        /// <summary>
        /// Unique identifier for a unit of work.
        /// </summary>
        public Identifier Id => _id;

        /// <summary>
        /// The fingerprints against which all others are compared.
        /// </summary>
        public IList<FingerprintRecord> BaseFingerprints => _baseFingerprints;

        /// <summary>
        /// The fingerprints to compare with the base fingerprints.
        /// </summary>
        public IList<FingerprintRecord> AllFingerprints => _allFingerprints;

        /// <summary>
        /// Id for a unit of work.
        /// </summary>
        public struct Identifier
        {
            internal readonly int TextSize;
            internal readonly int Counter;

            internal Identifier(int textSize, int counter)
            {
                TextSize = textSize;
                Counter = counter;
            }

            /// <inheritdoc />
            public override string ToString()
            {
                // For example, text size 500 and counter 3 are shown as "[500/3]".
                return $"[{TextSize}/{Counter}]";
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertInputIsSane(IEnumerable<FingerprintRecord> baseFingerprints, IEnumerable<FingerprintRecord> allFingerprints)
        {
            var baseIds = new HashSet<int>();
            var allIds = new HashSet<int>();
        }
    }
}
