using System.Collections.Generic;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Pairs a review's configuration with the details of its batches for a single response.
    /// </summary>
    public class ReviewDetails
    {
        /// <summary>
        /// The details for the given batches
        /// </summary>
        public IEnumerable<BatchDetail> BatchDetails { get; internal set; }

        /// <summary>
        /// The configuration details for the review
        /// </summary>
        public ReviewInfo ReviewInfo { get; internal set; }
    }
}
