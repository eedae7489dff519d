namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  ///   Contains information about an object that is important in
  ///   the context of a search filter. This could be an ID of a person,
  ///   an ID of the system metadata field (e.g. DataSource) or a custom field name or ID.
  /// </summary>
  public class SearchFilterInfo
  {
    /// <summary>
    ///   ID of the field (or person) that was originally used for creating the search filter.
    /// </summary>
    public int ID { get; set; }

    /// <summary>
    ///   The display name of the field, or the name of the person or directory entry.
    /// </summary>
    public string Name { get; set; }
  }
}
