using System;

namespace IXVARO.EdaData.Search;

/// <summary>
/// Represents the index statistics.
/// </summary>
public class IndexStatistics
{
    /// <summary>
    /// Gets or sets index.
    /// </summary>
    public Index? Index { get; set; }

    /// <summary>
    /// Gets or sets document count.
    /// </summary>
    public int DocumentCount { get; set; }

    /// <summary>
    /// Gets or sets fragmentation.
    /// </summary>
    public int Fragmentation { get; set; }

    /// <summary>
    /// Gets the index size
    /// </summary>
    public long IndexSize
    {
        get
        {
            // Any nonzero byte count, including a negative one, goes through the division.
            if (IndexSizeBytes != 0)
            {
                // This is integer division to whole mebibytes, truncating. 5,242,880 bytes gives
                // 5, and anything under 1,048,576 bytes gives 0.
                return IndexSizeBytes / (1024 * 1024);
            }

            return 0;
        }
    }

    /// <summary>
    /// Gets or sets the index size in bytes.
    /// </summary>
    public long IndexSizeBytes { get; set; }

    /// <summary>
    /// Gets or sets the state of the indices.
    /// </summary>
    public IndexStates IndexState { get; set; }

    /// <summary>
    /// Checks for pending adds and deletes.
    /// </summary>
    public bool IsDirty
    {
        // Negative pending counts do not make the index dirty; only positive ones do.
        get { return PendingAdds > 0 || PendingDeletes > 0; }
    }

    /// <summary>
    /// Gets or sets last updated date.
    /// </summary>
    public DateTime? LastUpdated { get; set; }

    /// <summary>
    /// Gets last updated date in local time.
    /// </summary>
    public DateTime? LastUpdatedLocalTime
    {
        get
        {
            // LastUpdated is treated as UTC here. A value whose Kind is Local is returned
            // unchanged, and one whose Kind is Unspecified is converted as if it were UTC.
            return LastUpdated?.ToLocalTime();
        }
    }

    /// <summary>
    /// Gets or sets pending adds.
    /// </summary>
    public int PendingAdds { get; set; }

    /// <summary>
    /// Gets or sets pending deletes.
    /// </summary>
    public int PendingDeletes { get; set; }

    /// <summary>
    /// Gets or sets total indexes.
    /// </summary>
    public int TotalIndexes { get; set; }

    /// <summary>
    /// Gets or sets word count.
    /// </summary>
    public long WordCount { get; set; }
}
