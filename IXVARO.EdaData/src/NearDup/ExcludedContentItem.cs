#nullable disable
namespace IXVARO.EdaData.NearDup;

/// <summary>NearDup object that describes an excluded content item data structure.</summary>
[DebuggerDisplay("{Id}")]
public sealed class ExcludedContentItem
{
    /// <summary>
    /// Gets the DateModified.
    /// </summary>
    /// <value>
    /// The date the excluded phrase was last modified.
    /// </value>
    public DateTime? DateModified { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Gets or sets the Id. Unique identifier
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the phrase.
    /// </summary>
    /// <value>
    /// The phrase.
    /// </value>
    public string Phrase { get; set; } = string.Empty;
}
