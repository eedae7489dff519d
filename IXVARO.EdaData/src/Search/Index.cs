namespace IXVARO.EdaData.Search;

/// <summary>
/// Represents the index of the inventory files.
/// </summary>
[DebuggerDisplay("StorageId: {StorageId}, State: {State}, IsIxvaroIndex: {IsIxvaroIndex}")]
public class Index
{
    /// <summary>
    /// Path to the index file.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// Gets or sets a value indicating whether this instance is a IXVARO created index.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is ixvaro index; otherwise, <c>false</c>.
    /// </value>
    public bool IsIxvaroIndex { get; set; }

    /// <summary>
    /// Gets or sets storage ID.
    /// </summary>
    public int StorageId { get; set; } = -1;

    /// <summary>
    /// Gets or sets state of storage.
    /// </summary>
    public IndexStates State { get; set; }
}
