namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  ///   Get statistics per search on their document counts and size, specifically looking at
  ///   the unique values. For example, if three documents all hit on search1, only one
  ///   record will be returned with that search's numbers in it.
  /// </summary>
  public class SearchAnalysisRecord
  {
    /// <summary>
    ///   Search identifier
    /// </summary>
    public int SearchId { get; set; }

    /// <summary>
    ///   Unique documents that hit on this search. If a document hits on three searches, but
    ///   has one result per search, there will be only one hit counted to this search.
    /// </summary>
    public int UniqueCount { get; set; }

    /// <summary>
    ///   Delimited list of unique documents expressed as
    ///   [IsParent]:[SizeOfDataSource]. The resulting string is sent in like
    ///   1:341006&lt;litsub /&gt;1:250102&lt;litsub /&gt;0:3600975...
    /// </summary>
    public string UniqueFamilyStats { get; set; }
  }
}
