using System;
using System.Collections.Generic;
using IXVARO.Eda.EarlyReview;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Manages batch review data.
    /// </summary>
    public interface IBatchReviewModel
    {
        /// <summary>
        /// Sets the tag to its given state
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="reviewBatchItemId">The review batch item identifier.</param>
        /// <param name="tagId">The tag identifier.</param>
        /// <param name="tagState">if set to <c>true</c> [tag state].</param>
        void SetTagState(int reviewBatchId, int reviewBatchItemId, int tagId, bool tagState);

        /// <summary>
        /// Gets the batch item.
        /// </summary>
        /// <param name="reviewBatchItemId">The review batch item identifier.</param>
        /// <returns>The review batch item.</returns>
        ReviewBatchItem GetReviewBatchItemById(int reviewBatchItemId);

        /// <summary>
        /// Gets the review batch item by the indicated inventory id.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="inventoryId">The inventory identifier.</param>
        /// <returns>The review batch item.</returns>
        ReviewBatchItem GetReviewBatchItemByInventoryId(int reviewBatchId, int inventoryId);

        /// <summary>
        /// Gets a review batch item given its primary_family_id (old) or inventory id (new)
        /// </summary>
        /// <param name="inventoryId">primary_family_id/inventory id</param>
        /// <returns>Review batch item</returns>
        ReviewBatchItem GetReviewBatchItemByInventoryId(int inventoryId);

        /// <summary>
        /// Gets the review batch items.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <returns></returns>
        IEnumerable<ReviewBatchItem> GetReviewBatchItems(int reviewBatchId, ReviewFilters reviewFilters);

        /// <summary>
        /// Gets the review batch inventory items.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="page">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>The review batch inventory items.</returns>
        IEnumerable<ReviewBatchInventoryItem> GetReviewBatchInventoryItems(int reviewBatchId, int page, int pageSize, ReviewFilters reviewFilter);

        /// <summary>
        /// Gets the review batch inventory items page count.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>The review batch inventory items page count.</returns>
        int GetReviewBatchInventoryItemsPageCount(int reviewBatchId, int pageSize, IXVARO.Eda.EarlyReview.ReviewFilters reviewFilter);

        /// <summary>
        /// Gets the review identifier of the review's parent.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <returns>The parent review identifier.</returns>
        int GetReviewParentId(int reviewId);

        /// <summary>
        /// Gets the review batch progress information.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <returns>The review batch progress information.</returns>
        ReviewBatchProgressInfo GetReviewBatchProgress(int reviewBatchId);

        /// <summary>
        /// Gets the item (document) tag states.
        /// </summary>
        /// <param name="reviewBatchItemId">The item identifier.</param>
        /// <returns>The item's tag states</returns>
        ReviewBatchItemTagInfo GetItemTagStates(int reviewBatchItemId);

        /// <summary>
        /// Sets the primary tag state.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="reviewBatchItemId">The review batch item identifier.</param>
        /// <param name="primaryTagState">if set to <c>true</c> [primary tag state].</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>Returns the number of documents true primary tag has been set</returns>
        int SetPrimaryTagState(int reviewBatchId, int reviewBatchItemId, bool primaryTagState, string userName, Guid userId);

        /// <summary>
        /// Skips the item.
        /// </summary>
        /// <param name="reviewBatchItemId">The review batch item identifier.</param>
        /// <param name="userName">Name of the user.</param>
        void SkipItem(int reviewBatchItemId, string userName, Guid userId);

        /// <summary>
        /// Claims the item.
        /// </summary>
        /// <param name="reviewBatchItemId">The review batch item identifier.</param>
        /// <param name="username">Name of the user.</param>
        void ClaimItem(int reviewBatchItemId, string username);

        /// <summary>
        /// Edaweb Location of the instance
        /// </summary>
        string EdaWebLocation { get; set; }
    }
}
