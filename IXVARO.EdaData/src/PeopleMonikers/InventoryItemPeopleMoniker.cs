namespace IXVARO.EdaData.PeopleMonikers;

/// <summary>
/// Object that maps to the IXVARO.EdaData.Inventory.dbo.InventoryItemPeopleMoniker table.
/// This table contains a mapping of inventory items to people monikers.
/// </summary>
[DebuggerDisplay("Id: {Id}, InventoryID: {InventoryItemID}")]
public sealed class InventoryItemPeopleMoniker
{
    /// <summary>
    /// Gets the primary key of the InventoryItemPeopleMoniker table.
    /// </summary>
    public int ID { get; init; }

    /// <summary>
    /// Gets the InventoryItemID, a foreign key to the IXVARO.EdaData.Inventory.dbo.InventoryItem table.
    /// </summary>
    public int InventoryItemID { get; init; }

    /// <summary>
    /// Gets or sets the type of entity that created the entry in the mapping table.
    /// </summary>
    public int MonikerSource { get; set; }

    /// <summary>
    /// Gets the PeopleMonikerID, a foreign key to the IXVARO.EdaData.Inventory.dbo.PeopleMoniker table.
    /// </summary>
    public int PeopleMonikerID { get; init; }
}
