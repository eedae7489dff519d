/*
 * Extends the inventory ID group item with a review inventory item ID.
 */
using IXVARO.EdaData.Inventory;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    [Serializable]
    public sealed class ReviewInventoryItemIdGroupItemObject : InventoryItemIdGroupItemObject
    {
        public int ReviewInventoryItemId { get; set; }
    }
}
