namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  /// Totals across all searches. The Unique, Parent, Attachment and Family values count each
  /// document once. Count and Size count a document again for every search it hits. For example,
  /// one document of size 10 that hits two searches gives UniqueCount 1, UniqueSize 10, Count 2 and
  /// Size 20.
  /// </summary>
  public class SearchStat
  {
    /// <summary>
    ///   Number of unique document hits across all searches.
    /// </summary>
    public int UniqueCount { get; set; }

    /// <summary>
    ///   Size of unique document hits across all searches.
    /// </summary>
    public long UniqueSize { get; set; }

    /// <summary>
    ///   All top-level parents that have a search hit. If a document has multiple
    ///   search hits, only one will be counted towards this number.
    /// </summary>
    public int ParentCount { get; set; }

    /// <summary>
    ///   All attachments that hit on a search. If a document has multiple
    ///   search hits, only one will be counted towards this number.
    /// </summary>
    public int AttachmentCount { get; set; }

    /// <summary>
    ///   All documents that hit on a search, attachments and parents combined.
    ///   Documents that hit on more than one search will be counted again.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    ///   Size of all documents that hit on a search, parents and attachments combined.
    ///   Documents that hit on more than one search will be counted again.
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    ///   All families with documents that hit on a search. This is not a count of parents
    ///   as some documents that hit have no parent. They themselves form a family.
    ///   If a document has more than one search hit, only one will be counted towards this number.
    /// </summary>
    public int FamilyCount { get; set; }

    /// <summary>
    ///   Size of all families with documents that hit on a search. This counts document sizes
    ///   across families, but documents that are a member of multiple families are counted once.
    ///   If a document has more than one search hit, only one will be counted towards this number.
    /// </summary>
    public long FamilySize { get; set; }
  }
}
