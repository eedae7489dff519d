namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Responsible for creation review and review group records.
    /// </summary>
    internal interface IReviewDataCreator
    {
        /// <summary>
        /// Creates the review with the provided <see cref="Review"/> properties.
        /// </summary>
        /// <param name="review">Review that defines properties.</param>
        /// <param name="reviewItemCount"></param>
        /// <param name="parentReviewId"></param>
        /// <returns>Created review identifier.</returns>
        int CreateReview(Review review, int reviewItemCount, int? parentReviewId = null);

        /// <summary>
        /// Completes a review's creation, marking it as fully created.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        void CompleteCreation(int reviewId);
    }
}
