namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    /// <summary>
    /// The result of a minhash comparison.
    /// </summary>
    public struct SimilarityResult
    {
        /// <summary>
        /// ID of the matching fingerprint.
        /// </summary>
        public readonly int Id;
        /// <summary>
        /// Similarity score, in the range [0, 1].
        /// </summary>
        public readonly float Similarity;

        /// <param name="id">ID of the matching fingerprint.</param>
        /// <param name="similarity">Similarity score, in the range [0, 1].</param>
        public SimilarityResult(int id, float similarity)
        {
            Id = id;
            Similarity = similarity;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The doubled braces produce literal braces. For example, id 7 with similarity 0.8512
            // is shown as "{ 7: 0.85 }".
            return $"{{ {Id}: {Similarity:0.00} }}";
        }
    }
}
