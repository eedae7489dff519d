/*
 * Mutable value type grouping four integer IDs; Search.Execute takes a sequence of them as the
 * items to search.
 */
namespace IXVARO.Eda.Search
{
    public struct IndexItem
    {
        public int InventoryID { get; set; }
        public int FamilyPID { get; set; }
        public int IndexID { get; set; }
        public int IndexStorageID { get; set; }
    }
}
