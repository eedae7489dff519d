using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  ///   Returned during frequently hit document query.
  ///   <see cref="SearchRepository.GetHitCountsPerDocumentAndFamily" />
  /// </summary>
  public class FrequentlyHitDocumentRecord
  {
    /// <summary>
    ///   Number of search hits for a document. Note that this counts all search hits,
    ///   it doesn't habitually result in getting only the unique hits.
    /// </summary>
    public int SearchHitCount { get; set; }

    /// <summary>
    ///   Number of documents in this family, where each document is counted once per
    ///   search it hits on. This makes it so that documents that hit on multiple searches
    ///   have their counts artificially inflated.
    ///   Note that non-family documents are counted towards their own family here. If three
    ///   documents of one family hit on a search, one of which is a parent and two are attachments,
    ///   the attachment count would be 2 and the family count would be 3.
    /// </summary>
    public int NonUniqueDocCount { get; set; }

    /// <summary>
    ///   Size of all family documents for this document, counted the same way as
    ///   <see cref="NonUniqueDocCount" />
    /// </summary>
    public long NonUniqueFamilySize { get; set; }
  }
}
