namespace IXVARO.EdaData.Tagging;

/// <summary>Class to hold the number of records and byte size of data tagged with a specific tag.</summary>
[DebuggerDisplay("TagId: {TagId}, TagName: {TagName}")]
public sealed class TagInfo
{
    /// <summary>Gets or sets the count.</summary>
    /// <value>The count.</value>
    public long Count { get; init; }

    /// <summary>Gets or sets the count of top level families</summary>
    /// <value>The family count.</value>
    public long FamilyCount { get; init; }

    /// <summary>Gets or sets the size of top level families.</summary>
    /// <value>The size of the family.</value>
    public long FamilySize { get; init; }

    /// <summary>Gets or sets the filtered count.</summary>
    /// <value>The filtered count.</value>
    public long FilteredCount { get; init; }

    /// <summary>Gets or sets the size of the filtered.</summary>
    /// <value>The size of the filtered.</value>
    public long FilteredSize { get; init; }

    /// <summary>Gets or sets the tag .</summary>
    /// <value>The tag.</value>
    public int TagId { get; init; }

    /// <summary>Gets or sets the name of the tag.</summary>
    /// <value>The name of the tag.</value>
    public string TagName { get; init; }
}
