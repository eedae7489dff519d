using System.Collections.Generic;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Validates a review before it is created or updated.
    /// </summary>
    internal interface IReviewCreationValidator
    {
        /// <summary>
        /// Validates the review.
        /// </summary>
        /// <param name="review">The review.</param>
        /// <param name="numberOfDocuments">The number of documents.</param>
        /// <param name="reviewDocumentSourceIds">The review document source ids.</param>
        /// <param name="update">if set to true the review is validated for an update.</param>
        void ValidateReview(Review review, int numberOfDocuments, ICollection<int> reviewDocumentSourceIds = null, bool update = false);
    }
}
