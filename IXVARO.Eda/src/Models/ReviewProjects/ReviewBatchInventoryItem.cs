using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// An item within a review batch
    /// </summary>
    public class ReviewBatchInventoryItem : DocListInventoryItem
    {
        /// <summary>
        ///     Indicates if this document is considered relevant
        /// </summary>
        public bool PrimaryTagState { get; internal set; }

        /// <summary>
        /// Unique identifier of the review batch item
        /// </summary>
        public int ReviewBatchItemId { get; internal set; }

        /// <summary>
        ///     Indicates the reviewing state
        /// </summary>
        public ReviewItemStates ReviewItemState { get; internal set; }

        /// <summary>
        /// Private, so instances come only from Create, which sets the batch-specific fields after
        /// the base constructor copies the DocList columns.
        /// </summary>
        private ReviewBatchInventoryItem(InventoryItemDocListObject inventoryItemDocListObject) :
            base(inventoryItemDocListObject)
        {
            
        }

        /// <summary>
        /// The batch object is passed to a base constructor that takes InventoryItemDocListObject,
        /// so it must derive from that type to supply the shared columns.
        /// </summary>
        internal static ReviewBatchInventoryItem Create(ReviewBatchInventoryItemObject reviewBatchInventoryItemObject)
        {
            return new ReviewBatchInventoryItem(reviewBatchInventoryItemObject)
            {
                PrimaryTagState = reviewBatchInventoryItemObject.PrimaryTagState,
                ReviewBatchItemId = reviewBatchInventoryItemObject.ReviewBatchItemId,
                ReviewItemState = reviewBatchInventoryItemObject.ReviewItemState,
            };
        }
    }
}
