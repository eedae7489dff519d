using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Retrieves review data
    /// </summary>
    internal interface IReviewRetriever
    {
        /// <summary>
        /// Gets the review.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <returns>The specified review.</returns>
        Review GetReview(int reviewId);

        /// <summary>
        /// Gets the specified review info.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <returns>The specified review info.</returns>
        ReviewInfo GetReviewInfo(int reviewId);

        /// <summary>
        /// Gets the specified user's assigned review information.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>The specified user's assigned review information.</returns>
        UserReviewInfo GetUserReviewInfo(int reviewId, Guid userId);

        /// <summary>
        /// Gets all review infos.
        /// </summary>
        /// <returns>The review infos.</returns>
        IEnumerable<ReviewInfo> GetReviewInfos();

        /// <summary>
        /// Gets all user assigned review infos.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>The user assigned review infos.</returns>
        IEnumerable<UserReviewInfo> GetUserReviewInfos(Guid userId);

        /// <summary>
        /// Gets the review details.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="skipBatches">The skip batches.</param>
        /// <param name="takeBatches">The take batches.</param>
        /// <param name="skipReviewInfo">if set to true will not gather  the review info; not necesssary in instances where it has already been gathered previously.</param>
        /// <returns>The review details.</returns>
        ReviewDetails GetReviewDetails(int reviewId, Guid userId, int skipBatches, int takeBatches, bool skipReviewInfo);

        /// <summary>
        /// Gets the review details for all users.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="skipBatches">The skip batches.</param>
        /// <param name="takeBatches">The take batches.</param>
        /// <param name="skipReviewInfo">if set to true will not gather  the review info; not necesssary in instances where it has already been gathered previously.</param>
        /// <returns>The review details.</returns>
        ReviewDetails GetReviewDetails(int reviewId, int skipBatches, int takeBatches, bool skipReviewInfo);
    }
}
