namespace IXVARO.EdaData.Search;

/// <summary>
/// Data object class for holding just the ID, Search text for a saved search.
/// </summary>
[DebuggerDisplay("{Id} {Name, nq}")]
public sealed class SavedSearchName
{
    /// <summary>
    /// Gets the record ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets the name associated to the saved search.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Gets the search term of the saved search.
    /// </summary>
    public string? SearchTerm { get; init; }
}
