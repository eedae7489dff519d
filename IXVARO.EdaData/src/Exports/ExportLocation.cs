/*
 * Identifies one location of an export by a file name without extension, with a completion flag.
 */
namespace IXVARO.EdaData.Exports;

using System.Diagnostics;

[DebuggerDisplay("{Id}, Export:{ExportId}, {CompletedDisplay, nq}")]
public sealed class ExportLocation
{
    #region Properties

    public int ExportId { get; init; }

    public string FileNameWithoutExtension { get; init; }

    public int Id { get; init; }

    public bool IsComplete { get; init; }

    /// <summary>
    /// Private text shown only by the DebuggerDisplay attribute.
    /// </summary>
    private string CompletedDisplay => this.IsComplete ? "Completed" : "Not Complete";
    #endregion Properties
}
