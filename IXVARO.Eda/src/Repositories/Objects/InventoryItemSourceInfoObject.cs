/*
 * Pairs an inventory item ID with the ID of its source.
 */
namespace IXVARO.Eda.Repositories.Objects
{
    public class InventoryItemSourceInfoObject
    {
        public int InventoryItemId { get; set; }

        public int SourceId { get; set; }
    }
}
