/*
 * Items inside review batches: created from review inventory ids or from inventory ids, claimed by
 * user name, and changed in state singly or in bulk. Lookups cover items, their inventory ids and
 * their tag states. Paged reads take a page number and page size, a matching page-count query
 * takes the same size, and both accept ReviewFilters.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.EarlyReview;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Review
{
    internal interface IReviewBatchItemRepository : ICaseRepository
    {
        bool AllItemsInState(int reviewBatchId, IEnumerable<ReviewItemStates> reviewItemStates);

        void ClaimItem(int reviewBatchItemId, string username);

        /// <summary>
        /// Records both a user name and a user Guid with the new state. The bulk form below takes
        /// the same pair.
        /// </summary>
        void UpdateItemState(int reviewBatchItemId, String userName, Guid userId, ReviewItemStates reviewItemState);

        void UpdateItemsState(IEnumerable<int> reviewBatchItemIds, string userName, Guid userId, ReviewItemStates reviewItemState);

        void Create(int reviewBatchId, IEnumerable<int> reviewInventoryIds);

        /// <summary>
        /// parentReviewId is optional and is null when omitted.
        /// </summary>
        void CreateWithInventoryIds(int reviewBatchId, ICollection<int> inventoryIds, int? parentReviewId = null);

        ICollection<int> GetInventoryIds(int reviewBatchId);

        ICollection<ReviewBatchInventoryItemObject> GetReviewBatchInventoryItems(int reviewBatchId, int page, int pageSize, ReviewFilters reviewFilters);

        int GetReviewBatchInventoryItemsPageCount(int reviewBatchId, int pageSize, ReviewFilters reviewFilter);

        ReviewBatchItemObject GetReviewBatchItem(int reviewBatchItemId);

        ReviewBatchItemObject GetReviewBatchItemByInventoryId(int reviewBatchId, int inventoryId);

        /// <summary>
        /// Looks an item up by inventory id alone, without a batch id.
        /// </summary>
        ReviewBatchItemObject GetReviewBatchItemByInventoryId(int inventoryId);

        IEnumerable<ReviewBatchItemObject> GetReviewBatchItems(int reviewBatchId, ReviewFilters reviewFilter);

        ICollection<ReviewBatchItemTagStateObject> GetReviewBatchItemTagStates(int reviewBatchItemId);
    }
}
