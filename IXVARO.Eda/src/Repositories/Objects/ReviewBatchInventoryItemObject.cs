using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// <see cref="ReviewBatchInventoryItemObject"/> contains the data needed for a member of the returned page in the <see cref="ReviewBatch"/> document-viewing UI.
    /// <para/>The object is an extension of <see cref="InventoryItemDocListObject"/>, adding the state and primary tag state of the document.
    /// </summary>
    internal class ReviewBatchInventoryItemObject : InventoryItemDocListObject
    {
        /// <summary>
        /// Adds the document's review state and primary tag answer to the list row the viewer
        /// shows.
        /// </summary>
        public bool PrimaryTagState { get; internal set; }
        public int ReviewBatchItemId { get; internal set; }
        public ReviewItemStates ReviewItemState { get; internal set; }
    }
}
