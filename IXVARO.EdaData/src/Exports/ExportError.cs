/*
 * Init-only error raised for one inventory item during an export, with category, message, detail
 * and data, plus flags for exclusion and pending deletion.
 */
namespace IXVARO.EdaData.Exports;

using System;
using System.Diagnostics;

[DebuggerDisplay("{Id}, Export:{ExportId}, Inventory:{InventoryId}")]
public sealed class ExportError
{
    #region Properties

    public ExportErrorCategory Category { get; init; }

    public DateTime Created { get; init; }

    public string Data { get; init; }

    /// <summary>
    /// DeletePending is an int, not a bool.
    /// </summary>
    public int DeletePending { get; init; }

    public string Detail { get; init; }

    public bool ExcludeItem { get; init; }

    public int ExportId { get; init; }

    public int Id { get; init; }

    public int InventoryId { get; init; }

    public string Message { get; init; }
    #endregion Properties
}
