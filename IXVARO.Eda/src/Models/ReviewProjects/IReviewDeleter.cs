using System.Collections.Generic;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Handles deleting reviews.
    /// </summary>
    internal interface IReviewDeleter
    {
        /// <summary>
        /// Deletes the specified review.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        void Delete(int reviewId);

        /// <summary>
        /// Deletes the batch details of the review for the given items.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="inventoryIds">The inventory ids.</param>
        /// <param name="documentSourceIds">The document source ids.</param>
        void DeleteBatchDetails(int reviewId, ICollection<int> inventoryIds, ICollection<int> documentSourceIds);
    }
}
