namespace IXVARO.EdaData.Tagging;

/// <summary>
/// Data object class that represents the IXVAROInventory.Tag data object.
/// </summary>
[DebuggerDisplay("ID: {ID}, Count: {Count}")]
public sealed record Tag(string Name)
{
    /// <summary>
    /// Gets a value indicating the number of top and child items that are tagged with the tag.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public int Count { get; init; }

    /// <summary>
    /// Gets the count filtered.
    /// </summary>
    public int CountFiltered { get; init; }

    /// <summary>
    /// Gets or sets the description for the tag.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description { get; init; }

    /// <summary>
    /// Gets a value indicating the number of top level items tagged that have children.
    /// </summary>
    /// <value>
    /// The size of the family.
    /// </value>
    public int FamilyCount { get; init; }

    /// <summary>
    /// Gets a value indicating the size of items in the tag that have children.
    /// </summary>
    /// <value>
    /// The size of the family.
    /// </value>
    public long FamilySize { get; init; }

    /// <summary>
    /// Gets a value indicating the record ID.
    /// </summary>
    public int ID { get; init; }

    /// <summary>
    /// Gets or sets the name of the tag.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name { get; init; } = Name;

    /// <summary>
    /// Gets a value indicating the size of the tags in the tag.
    /// </summary>
    /// <value>
    /// The size.
    /// </value>
    public long Size { get; init; }
}
