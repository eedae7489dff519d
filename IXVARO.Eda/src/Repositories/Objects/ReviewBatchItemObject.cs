using IXVARO.Eda.Models.ReviewProjects;
using IXVARO.Eda.Review;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// <see cref="ReviewBatchItemObject"/> contains the data about a <see cref="ReviewBatchItem"/>.
    /// <para/>Includes item state, time tagged, and primary tag state.
    /// </summary>
    internal class ReviewBatchItemObject
    {
        /// <summary>
        /// ReviewInventoryItemId links this batch item back to the review's own item record.
        /// </summary>
        public int InventoryItemId { get; internal set; }
        public bool PrimaryTagState { get; internal set; }
        public int ReviewBatchId { get; internal set; }
        public int ReviewBatchItemId { get; internal set; }
        /// <summary>
        /// ReviewedBy and ReviewedOn stay empty until the item is reviewed, and ReviewedOn is null
        /// for unreviewed items.
        /// </summary>
        public string ReviewedBy { get; internal set; }
        public DateTime? ReviewedOn { get; internal set; }
        public ReviewItemStates ReviewItemState { get; internal set; }
        public int ReviewInventoryItemId { get; internal set; }
    }
}
