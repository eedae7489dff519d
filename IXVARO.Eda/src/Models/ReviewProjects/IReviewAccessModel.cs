using System;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// An interface to encapsulate database calls for review access-related operations.
    /// </summary>
    public interface IReviewAccessModel
    {
        /// <summary>
        /// Determines whether the user has access to the indicated review.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>True if the review can be accessed by the indicated user, false otherwise.</returns>
        bool CanAccessReview(int reviewId, Guid userId);
    }
}
