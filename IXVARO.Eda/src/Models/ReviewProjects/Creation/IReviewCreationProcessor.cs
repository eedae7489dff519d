namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Processes a review after all necessary review-related properties are set.
    /// </summary>
    internal interface IReviewCreationProcessor
    {
        /// <summary>
        /// Processes the specified review.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="review">The review.</param>
        /// <param name="reviewDocumentSelectionResults">The review document selection results.</param>
        void Process(int reviewId, Review review, ReviewDocumentSelectionResults reviewDocumentSelectionResults, bool update = false);
    }
}
