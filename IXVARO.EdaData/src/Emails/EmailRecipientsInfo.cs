/*
 * Holds an item's From, To, CC and BCC as plain strings, keyed by InventoryItemId, alongside a
 * fixed cache key constant.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{InventoryItemId}")]
public sealed class EmailRecipientsInfo
{
    public const string LastInventoryConversantCacheKey = "LAST_INVENTORY_CONVERSANT";

    #region Properties

    public string BCC { get; init; }

    public string CC { get; init; }

    public string From { get; init; }

    public int InventoryItemId { get; init; }

    public string To { get; init; }
    #endregion Properties
}
