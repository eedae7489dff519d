using IXVARO.Eda.Review;
using System;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// A model for the configuration details associated with sample review creation.
    /// </summary>
    public class SampleConfiguration : IEquatable<SampleConfiguration>
    {
        /// <summary>
        ///     Confidence interval range percentage
        /// </summary>
        public ConfidenceIntervals? ConfidenceInterval { get; set; }

        /// <summary>
        ///     Confidence level for the confidence interval
        /// </summary>
        public ConfidenceLevels? ConfidenceLevel { get; set; }

        /// <summary>
        /// The fixed number of documents in the sample review.
        /// </summary>
        public int? FixedDocumentCount { get; set; }

        /// <summary>
        /// All three settings must match exactly, with two nulls counting as equal; a null other
        /// throws.
        /// </summary>
        public bool Equals(SampleConfiguration other)
        {
            
            return
                ConfidenceInterval == other.ConfidenceInterval &&
                ConfidenceLevel == other.ConfidenceLevel &&
                FixedDocumentCount == other.FixedDocumentCount;
        }
    }
}
