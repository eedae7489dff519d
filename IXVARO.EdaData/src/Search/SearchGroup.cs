namespace IXVARO.EdaData.Search;

/// <summary>
/// Data Object Class that represents search execution data.
/// </summary>
[DebuggerDisplay("{ID} {Name, nq}")]
public sealed class SearchGroup
{
    /// <summary>
    /// Gets the total size of the search result family.
    /// </summary>
    public long FamilySize { get; init; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public int ID { get; init; }

    /// <summary>
    /// Gets the last edited.
    /// </summary>
    /// <value>The last edited.</value>
    public DateTime? LastEdited { get; init; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets the result count.
    /// </summary>
    public int ResultCount { get; init; }
}
