/*
 * Links a tag to a group, carrying the group's name and type next to the link's own id.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Tagging;

[DebuggerDisplay("Id: {Id}, TagID: {TagID}, GroupID: {GroupID}")]
public sealed class InventoryGroupTag
{
    public int GroupID { get; init; }
    public string GroupName { get; init; }
    public InventoryGroupTagType GroupType { get; init; }
    public int ID { get; init; }
    public int TagID { get; init; }
}
