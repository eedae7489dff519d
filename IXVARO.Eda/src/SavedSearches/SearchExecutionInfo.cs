using System;

namespace IXVARO.Eda.SavedSearches
{
  /// <summary>
  ///   Information returned after a user search is executed
  /// </summary>
  public class SearchExecutionInfo
  {
    /// <summary>
    ///   Text of the search.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    ///   If search had an error and could not complete, this
    ///   will be false.
    /// </summary>
    public bool SearchCompleted { get; set; }

    /// <summary>
    ///   Identifier of the search.
    /// </summary>
    public int SearchID { get; set; }

    /// <summary>
    ///   Number of bytes used to perform the search.
    /// </summary>
    public long Memory { get; set; }

    /// <summary>
    ///   Items that were hit by the search.
    /// </summary>
    public int ResultCount { get; set; }

    /// <summary>
    ///   Total time spent performing search.
    /// </summary>
    public TimeSpan ElapsedTime { get; set; }
  }
}
