/*
 * Holds one document's near-duplicate grouping as an immutable record: its inventory id, its
 * group, the group's master document and a similarity byte.
 */
namespace IXVARO.Eda.Analytics
{
    public class NearDupeGroupItem
    {
        private readonly int _inventoryId;
        private readonly int _group;
        private readonly int _master;
        private readonly byte _similarity;

        public NearDupeGroupItem(int inventoryId, int group, int master, byte similarity)
        {
            _inventoryId = inventoryId;
            _group = group;
            _master = master;
            _similarity = similarity;
        }

        public int InventoryId
        {
            get { return _inventoryId; }
        }

        public int Group
        {
            get { return _group; }
        }

        public int Master
        {
            get { return _master; }
        }

        /// <summary>
        /// A document is its group's master when its master id equals its own inventory id.
        /// </summary>
        public bool IsMaster
        {
            get { return _master == _inventoryId; }
        }

        public byte Similarity
        {
            get { return _similarity; }
        }

    }
}
