/*
 * Display form of an export error. It has the same core fields as ExportError but drops
 * ExcludeItem and adds the item's ExportNumber and a SourceLabel. The two classes are separate, so
 * a field added to one is not carried over to the other.
 */
namespace IXVARO.EdaData.Exports;

using System;
using System.Diagnostics;

[DebuggerDisplay("{Id} Export:{ExportId}, Inventory:{InventoryId}")]
public sealed class ExportErrorDisplayData
{
    #region Properties

    public ExportErrorCategory Category { get; init; }

    public DateTime Created { get; init; }

    public string Data { get; init; }

    public int DeletePending { get; init; }

    public string Detail { get; init; }

    public int ExportId { get; init; }

    public string ExportNumber { get; init; }

    public int Id { get; init; }

    public int InventoryId { get; init; }

    public string Message { get; init; }

    public string SourceLabel { get; init; }
    #endregion Properties
}
