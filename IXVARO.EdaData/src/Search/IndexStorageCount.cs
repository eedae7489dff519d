namespace IXVARO.EdaData.Search;

/// <summary>
/// Data object class that represents an undocumented data object. It is used as a value class to hold the storage and index ID information from the inventory database.
/// </summary>
[DebuggerDisplay("AssignedIndexId: {AssignedIndexId}, AssignedCount: {AssignedCount}")]
public sealed record IndexStorageCount(int IndexStorageID)
{
    /// <summary>
    /// Gets the index storage ID.
    /// </summary>
    /// <value>The index storage ID.</value>
    public int IndexStorageID { get; init; } = IndexStorageID;

    /// <summary>Gets or sets the assigned count.</summary>
    /// <value>The assigned count.</value>
    public int AssignedCount { get; set; }

    /// <summary>Gets or sets the assigned index identifier.</summary>
    /// <value>The assigned index identifier.</value>
    public int AssignedIndexId { get; set; }
}
