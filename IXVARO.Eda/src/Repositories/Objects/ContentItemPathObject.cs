/*
 * Pairs an inventory item ID with a file path string.
 */
namespace IXVARO.Eda.Repositories.Objects
{
    public class ContentItemPathObject
    {
        public string FilePath { get; set; }

        public int InventoryItemId { get; set; }
    }
}
