using System.Collections.Generic;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Handles the setup aspects for a review.
    /// </summary>
    internal interface IReviewSetup
    {
        /// <summary>
        /// Gets the types of the batching enabled for the given review type.
        /// </summary>
        /// <param name="reviewType">Type of the review.</param>
        /// <returns>The enabled batching types.</returns>
        IEnumerable<BatchTypeInfo> GetEnabledBatchingTypes(ReviewTypes reviewType);

        /// <summary>
        /// Gets the enabled review types.
        /// </summary>
        /// <returns>The types of reviews enabled.</returns>
        IEnumerable<ReviewTypes> GetEnabledReviewTypes();
    }
}
