/*
 * Init-only group or list entry for an inventory item, with its type, name, description and owner.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{InventoryId} {ListName, nq}")]
public sealed class LotusNotesGroup
{
    #region Properties

    public string GroupType { get; init; }

    public int InventoryId { get; init; }

    public string ListDescription { get; init; }

    public string ListName { get; init; }

    public string ListOwner { get; init; }
    #endregion Properties
}
