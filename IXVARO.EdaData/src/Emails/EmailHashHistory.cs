/*
 * Records one hash value computed for an inventory item, together with the version it belongs to
 * and the time it was created.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

[DebuggerDisplay("{Id} InventoryID:{InventoryId}, v.{VersionNumber}")]
public sealed class EmailHashHistory
{
    #region Properties

    public string Hash { get; init; }

    public DateTime HashCreated { get; init; }

    public int Id { get; init; }

    public int InventoryId { get; init; }

    public int VersionNumber { get; init; }
    #endregion Properties
}
