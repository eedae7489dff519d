#nullable enable
namespace IXVARO.EdaData.Search;

/// <summary>
/// Data object that defines a saved EDA search.
/// </summary>
[DebuggerDisplay("{ID} {Status}")]
public sealed class SavedSearch
{
    /// <summary>
    /// Falls back to SearchTerm when Name is whitespace, so the result can still be null if
    /// SearchTerm is null.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? SearchTerm : Name;

    public string DisplaySummary {
        get {
            var summary = string.Empty;
            if (!string.IsNullOrWhiteSpace(Name))
                summary = $"{nameof(Name)}: {Name}{Environment.NewLine}";
            // The label comes from nameof(Search), giving "Search:" followed by the term. The term
            // line is always present, while the Name line appears only for a non-blank name.
            summary += $"{nameof(Search)}: {SearchTerm}";
            return summary;
        }
    }

    /// <summary>
    /// Gets or sets the endDate for date ranged search term.
    /// </summary>
    public DateTime? EndDate
    {
        get => endDate;
        set { SetProperty(ref endDate, value); }
    }

    private DateTime? endDate;

    /// <summary>
    /// A generic place to store any saved search errors.
    /// </summary>
    public string? Errors { get; set; }

    public long FamilySize { get; set; }

    public bool ForceExecution { get; set; }

    public bool HasErrors => !string.IsNullOrWhiteSpace(Errors);

    /// <summary>
    /// Indicates if this search has any tags associated with it.
    /// </summary>
    public bool HasTags { get; set; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int ID { get; init; }

    /// <summary>
    /// Gets or sets the value indicating whether the custodian filter is enabled.
    /// </summary>
    public bool IsCustodianFilterEnabled
    {
        get => isCustodianFilterEnabled;
        set { SetProperty(ref isCustodianFilterEnabled, value); }
    }

    private bool isCustodianFilterEnabled;

    /// <summary>
    /// Gets or sets the value indicating whether the file filter is enabled.
    /// </summary>
    public bool IsFileFilterEnabled
    {
        get => isFileFilterEnabled;
        set { SetProperty(ref isFileFilterEnabled, value); }
    }

    private bool isFileFilterEnabled;

    /// <summary>
    /// Gets or sets the value indicating whether the folder filter is enabled.
    /// </summary>
    public bool IsFolderFilterEnabled
    {
        get => isFolderFilterEnabled;
        set { SetProperty(ref isFolderFilterEnabled, value); }
    }

    private bool isFolderFilterEnabled;

    /// <summary>
    /// Gets or sets the value indicating whether the import session filter is enabled.
    /// </summary>
    public bool IsImportSessionFilterEnabled
    {
        get => isImportSessionFilterEnabled;
        set { SetProperty(ref isImportSessionFilterEnabled, value); }
    }

    private bool isImportSessionFilterEnabled;

    /// <summary>
    /// Gets or sets the value indicating whether the export filter is enabled.
    /// </summary>
    public bool IsExportFilterEnabled
    {
        get => isExportFilterEnabled;
        set { SetProperty(ref isExportFilterEnabled, value); }
    }

    private bool isExportFilterEnabled;

    /// <summary>
    /// Gets or sets the value indicating whether the language and other search filter is enabled.
    /// </summary>
    public bool IsOtherSearchFilterEnabled
    {
        get => isOtherSearchFilterEnabled;
        set { SetProperty(ref isOtherSearchFilterEnabled, value); }
    }

    private bool isOtherSearchFilterEnabled;

    /// <summary>
    /// Gets or sets the value indicating whether the tags filter is enabled.
    /// </summary>
    public bool IsTagsFilterEnabled
    {
        get => isTagsFilterEnabled;
        set { SetProperty(ref isTagsFilterEnabled, value); }
    }

    private bool isTagsFilterEnabled;

    /// <summary>
    /// Gets the last edited.
    /// </summary>
    public DateTime? LastEdited { get; set; }

    /// <summary>
    /// Gets the last time the search term was edited.
    /// </summary>
    /// <value>The last term changed.</value>
    public DateTime? LastEditedTerm { get; set; }

    /// <summary>
    /// Gets last executed.
    /// </summary>
    public DateTime? LastExecuted { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// This property is exposed so it can be changed from the UI.
    /// Override the ToString to display the name rather than the search term.
    /// By default, display the search term.
    /// </summary>
    public string? Name
    {
        get => name;

        set
        {
            // This is an ordinal comparison, so a change of case counts as a rename. Renaming
            // never calls SearchChanged, so Status and SearchTermChanged stay as they were.
            if (string.Equals(name, value))
                return;

            name = value;
            // Setting the same name again leaves this flag untouched.
            SearchNameChanged = true; // this will cause an update during search execution
        }
    }

    private string? name;

    /// <summary>
    /// Gets or sets the number of results returned by the search .
    /// </summary>
    public int? ResultCount { get; set; }

    /// <summary>
    /// Gets or sets the search group ID.
    /// </summary>
    public int? SearchGroupId { get; set; }

    /// <summary>
    /// Indicates whether the search name changed.
    /// When the search name changes, update the [Search].[name] value, but don't re-exec the query instance.
    /// </summary>
    public bool SearchNameChanged { get; set; }

    /// <summary>
    /// Gets or sets the search term.
    /// </summary>
    public string? SearchTerm
    {
        get => searchTerm;
        set { SetProperty(ref searchTerm, value); }
    }

    private string? searchTerm;

    /// <summary>
    /// Indicates whether the search term changed and thus requires an updated execution of the query.
    /// </summary>
    public bool SearchTermChanged { get; set; }

    public long Size { get; set; }

    /// <summary>
    /// Gets or sets the startDate for date ranged search term.
    /// </summary>
    public DateTime? StartDate
    {
        get => startDate;
        set { SetProperty(ref startDate, value); }
    }

    private DateTime? startDate;

    public SavedSearchState Status { get; set; }
    public int UniqueFamilyResultCount { get; set; }

    public int GetId()
    {
        return ID;
    }

    /// <summary>
    /// Gets a new instance of a new saved search.
    /// </summary>
    public static SavedSearch GetNewSavedSearch()
    {
        // Initializer order matters. Setting SearchTerm to "" runs SearchChanged, which stamps
        // LastEdited and LastEditedTerm with the current UTC time. Setting Name to "" sets
        // SearchNameChanged, which the last assignment clears again. Status is assigned after
        // SearchTerm, so it ends as New.
        return new SavedSearch { Name = "", ResultCount = null, SearchTerm = "", Errors = "", Status = SavedSearchState.New, SearchTermChanged = true, SearchNameChanged = false };
    }

    /// <summary>
    /// Unknown filter types report false rather than throwing.
    /// </summary>
    public bool IsFilterEnabled(SavedSearchFilterType filterType)
    {
        var enabled = filterType switch
        {
            SavedSearchFilterType.Custodian => IsCustodianFilterEnabled,
            SavedSearchFilterType.Tag => IsTagsFilterEnabled,
            SavedSearchFilterType.OtherSearch => IsOtherSearchFilterEnabled,
            SavedSearchFilterType.ImportSession => IsImportSessionFilterEnabled,
            SavedSearchFilterType.Export => IsExportFilterEnabled,
            SavedSearchFilterType.Folder => IsFolderFilterEnabled,
            SavedSearchFilterType.File => IsFileFilterEnabled,
            _ => false,
        };
        return enabled;
    }

    /// <summary>
    /// Only an Executed search becomes OutOfDate. New or other states keep their status, though the
    /// term is still flagged as changed.
    /// </summary>
    public void SearchChanged()
    {
        SearchTermChanged = true;
        // Both timestamps receive the same UTC instant.
        LastEditedTerm = LastEdited = DateTime.UtcNow;
        if (Status == SavedSearchState.Executed)
        {
            Status = SavedSearchState.OutOfDate;
        }
    }

    /// <summary>
    /// Serves the term, dates and filter flags, so a real change to any of them marks the search as
    /// needing re-execution.
    /// </summary>
    private void SetProperty<T>(ref T? property, T? newValue)
    {
        // Null to null is treated as no change, so no timestamps are touched.
        if (property is null && newValue is null)
            return; // no change needed

        // Null to a value, or a value to null, counts as a change. Equal values, such as the same
        // string or the same date, do not.
        if (property is null || !property.Equals(newValue))
        {
            property = newValue;
            SearchChanged();
        }
    }
}
