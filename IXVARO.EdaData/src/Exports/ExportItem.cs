/*
 * Init-only state of one inventory item within one export: target names and paths, sizes,
 * expansion counts, serialized data strings and export flags.
 */
namespace IXVARO.EdaData.Exports;

using System;
using System.Diagnostics;

[DebuggerDisplay("Export:{ExportId}, Inventory:{InventoryItemID}, {ExportedDisplay, nq}")]
public sealed class ExportItem
{
    #region Properties

    public string AttachData { get; init; }

    public string DupData { get; init; }

    public int ErrorCount { get; init; }

    /// <summary>
    /// Expected and actual expansion counts are stored side by side, and nothing here compares
    /// them.
    /// </summary>
    public int ExpandedCountActual { get; init; }

    public int ExpandedCountExpected { get; init; }

    public DateTime? ExportDate { get; init; }

    public int ExportID { get; init; }

    public int? ExportLocationId { get; init; }

    public string ExportNativeFileTitle { get; init; }

    public string ExportNumber { get; init; }

    public string ExportPath { get; init; }

    public string ExportTextFileTitle { get; init; }

    public string FileUri { get; init; }

    /// <summary>
    /// ForceOverwrite and WriteToTarget are nullable, so an unset value stays distinct from false.
    /// </summary>
    public bool? ForceOverwrite { get; init; }

    public int InventoryItemID { get; init; }

    public bool IsApiExported { get; init; }

    public bool IsExported { get; init; }

    public string LangData { get; init; }

    public long? NativeFileSize { get; init; }

    public int Ordinal { get; init; }

    public string OtherData { get; init; }

    public string SourceFile { get; init; }

    public string TagData { get; init; }

    public string TextHash { get; init; }

    public bool? WriteToTarget { get; init; }

    #endregion Properties

    /// <summary>
    /// Private, and used only by the DebuggerDisplay attribute to turn IsExported into readable
    /// text.
    /// </summary>
    private string ExportedDisplay => this.IsExported ? "Exported" : "Not Exported";
}
