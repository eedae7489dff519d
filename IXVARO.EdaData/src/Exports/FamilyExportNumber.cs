/*
 * Mutable counters for one family: its export number, its attachment count and the next attachment
 * number to assign.
 */
namespace IXVARO.EdaData.Exports;

using System.Diagnostics;

[DebuggerDisplay("{ExportNumber}, AttachCount:{AttachCount}")]
public sealed class FamilyExportNumber
{
    #region Properties

    public int AttachCount { get; set; }

    public string ExportNumber { get; set; }

    public int NextAttachNumber { get; set; }
    #endregion Properties
}
