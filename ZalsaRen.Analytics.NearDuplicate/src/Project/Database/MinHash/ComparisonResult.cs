using ZalsaRen.Analytics.NearDuplicate.Project.Database;
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    /// <summary>
    /// Represents the results of a single basis comparison.
    /// </summary>
    public class ComparisonResult
    {
        /// <summary>
        /// Holds one base fingerprint's id together with the matches that reached the threshold.
        /// The list is stored by reference and is not copied.
        /// </summary>
        private readonly int _id;
        private readonly IList<SimilarityResult> _similars;

        /// <summary>
        /// Constructs a <see cref="ComparisonResult"/>
        /// </summary>
        /// <param name="id">The ID of the fingerprint comparison basis.</param>
        /// <param name="similars">All of the fingerprints similar to the comparison basis.</param>
        public ComparisonResult(int id, IList<SimilarityResult> similars)
        {
            _id = id;
            _similars = similars;
        }

        /// <summary>
        /// The ID of the basis of comparison.
        /// </summary>
        public int Id => _id;

        /// <summary>
        /// All of the fingerprint matches.
        /// </summary>
        public IEnumerable<SimilarityResult> Similars => _similars;
    }
}
