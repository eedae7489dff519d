/*
 * Links a review batch item to its inventory item and primary tag state.
 */
namespace IXVARO.Eda.Models.ReviewProjects
{
    public class BatchItemTagState
    {
        public int ReviewBatchItemId { get; set;}
        public int InventoryItemId { get; set; }
        public bool PrimaryTagState { get; set; }
        public int SystemBatchItemId { get; set; }
    }
}
