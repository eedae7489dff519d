namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Handles all business operations for creating reviews.
    /// </summary>
    internal interface IReviewCreator
    {
        /// <summary>
        /// Creates the review.
        /// </summary>
        /// <param name="review">The review.</param>
        /// <returns>The created review id.</returns>
        int CreateReview(Review review);
    }
}
