using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  ///   Returned during frequently hit document query.
  ///   <see cref="SearchRepository.GetHitCountsPerDocumentAndFamily" />
  /// </summary>
  internal class SearchHitCountRecord
  {
    /// <summary>
    ///   Document ID or Parent ID
    /// </summary>
    public int Key { get; set; }

    /// <summary>
    ///   Number of hits for this document.
    /// </summary>
    public int Count { get; set; }
  }
}
