namespace IXVARO.EdaData.Search;

/// <summary>
/// Data object class that represents a specific saved search filter.  Filters are attached to a specific saved search.
/// </summary>
[DebuggerDisplay("{Id}, SavedSearchID: {SavedSearchId}, FilterType: {FilterType}")]
public sealed class SavedSearchFilter
{
    /// <summary>
    /// Gets the filter id.
    /// </summary>
    public int FilterId { get; init; }

    /// <summary>
    /// Gets the filter type.
    /// </summary>
    public SavedSearchFilterType FilterType { get; init; }

    /// <summary>
    /// Gets the id.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether apply the filter should include or exclude the results..
    /// </summary>
    public bool IncludeFilterResults { get; init; }

    /// <summary>
    /// Gets or sets the user defined label assigned to the filter.
    /// </summary>
    public string Label { get; set; } = default!;

    /// <summary>
    /// Gets the saved search id.
    /// </summary>
    public int SavedSearchId { get; init; }
}
