using System;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// An item within a review batch
    /// </summary>
    public class ReviewBatchItem
    {
        /// <summary>
        ///     The inventory item id associated with this review batch item
        /// </summary>
        public int InventoryItemId { get; internal set; }

        /// <summary>
        ///     Indicates if this document is considered relevant
        /// </summary>
        public bool PrimaryTagState { get; internal set; }

        /// <summary>
        /// Unique identifier of the review batch item
        /// </summary>
        public int ReviewBatchItemId { get; internal set; }

        /// <summary>
        ///     The name of the person that reviewed the document
        /// </summary>
        public string ReviewedBy { get; internal set; }

        /// <summary>
        ///     The date the document was reviewed
        /// </summary>
        public DateTime? ReviewedOn { get; internal set; }

        /// <summary>
        ///     Indicates the reviewing state
        /// </summary>
        public ReviewItemStates ReviewItemState { get; internal set; }
        
        /// <summary>
        /// A separate id from InventoryItemId; both are copied from the batch row, so a caller must
        /// pick the one its lookup expects.
        /// </summary>
        public int ReviewInventoryItemId { get; internal set; }

        /// <summary>
        /// One-to-one copy of the repository row; null ReviewedBy and ReviewedOn values stay null
        /// for documents not yet reviewed.
        /// </summary>
        internal static ReviewBatchItem Create(ReviewBatchItemObject reviewBatchItemObject)
        {
            return new ReviewBatchItem
            {
                InventoryItemId = reviewBatchItemObject.InventoryItemId,
                ReviewedBy = reviewBatchItemObject.ReviewedBy,
                ReviewedOn = reviewBatchItemObject.ReviewedOn,
                ReviewBatchItemId = reviewBatchItemObject.ReviewBatchItemId,
                PrimaryTagState = reviewBatchItemObject.PrimaryTagState,
                ReviewItemState = reviewBatchItemObject.ReviewItemState,
                ReviewInventoryItemId = reviewBatchItemObject.ReviewInventoryItemId 
            };
        }
    }
}
