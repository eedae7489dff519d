/*
 * Declares batch creation for a review, either from a collection of inventory ids in a given sort
 * direction or from predefined grouped items.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Responsible for batch creation.
    /// </summary>
    internal interface IBatchCreator
    {
        /// <summary>
        /// Creates batches.
        /// </summary>
        void CreateBatches(int batchReviewId, string createdBy, BatchConfig batchConfig,
            ICollection<int> sourceInventoryIds, int? parentReviewId, BatchSortDirection batchSortDirection, bool update);

        /// <summary>
        /// Takes items already grouped; grouping defaults to tag, update defaults to false, and the
        /// last flag chooses whether group ids serve as batch ordinals.
        /// </summary>
        void CreatePreDefinedBatches(int batchReviewId, BatchConfig batchConfig,
            IEnumerable<InventoryItemIdGroupItemObject> inventoryItemIdGroupItemObjects,
            string creator, int? parentReviewId,
            InventoryItemIdGroupSort batchGroup = InventoryItemIdGroupSort.Tag, bool update = false, bool useGroupIdAsOrdinal = false);
    }
}
