/*
 * Reduced mail store view carrying only the item id, the cache flag and the cache path.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{InventoryId}")]
public sealed class MailStoreCacheData
{
    #region Properties

    public string CachePath { get; init; }

    public int InventoryId { get; init; }

    public bool IsCached { get; init; }
    #endregion Properties
}
