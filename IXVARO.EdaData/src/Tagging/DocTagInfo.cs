/*
 * An inventory id's tags; HasTags is false for a null or empty list.
 */
namespace IXVARO.EdaData.Tagging;

public sealed record DocTagInfo(int InventoryId)
{
    public bool HasTags => Tags != null && Tags.Count > 0;

    public List<Tag> Tags { get; init; } = new();
}
