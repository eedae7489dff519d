using System;
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Builds review objects.
    /// </summary>
    internal interface IReviewFactory
    {
        /// <summary>
        /// Creates a review from a parent review.
        /// </summary>
        /// <param name="parentReview">The parent review.</param>
        /// <returns>The review.</returns>
        Review CreateFromReview(Review parentReview);

        /// <summary>
        /// Creates a review from the stored review object.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="review">The stored review object.</param>
        /// <param name="documentSourceIds">The document source ids.</param>
        /// <param name="primaryTagId">The primary tag identifier.</param>
        /// <param name="additionalTags">The additional tags.</param>
        /// <param name="assignedUsers">The assigned users.</param>
        /// <returns>The review.</returns>
        Review CreateFromReviewObject(int reviewId, ReviewObject review, List<int> documentSourceIds, int primaryTagId,
            ICollection<int> additionalTags, ICollection<Guid> assignedUsers);
    }
}
