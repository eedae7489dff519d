/*
 * Record of one export job with its name, type, state, run count, timestamps, session id and error
 * text. Name and state can change, and so can the inner config, detail and error strings.
 */
namespace IXVARO.EdaData.Exports;

using System;
using System.Diagnostics;

[DebuggerDisplay("{ID}, {Name, nq}")]
public sealed class Export
{
    #region Properties

    public bool Cancelled { get; set; }

    public DateTime Created { get; init; }

    public string Detail { get; init; }

    public string Error { get; init; }

    public string InnerConfig { get; set; } = string.Empty;

    public string InnerDetail { get; set; } = string.Empty;

    public string InnerError { get; set; } = string.Empty;

    /// <summary>
    /// True only when InnerError holds text; Error is not consulted.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(this.InnerError);

    public int ID { get; init; }

    public bool IsApiExport { get; init; }

    public bool IsDeleted { get; init; }

    public DateTime? LastExport { get; set; }

    public int IxvaroSessionId { get; set; }

    public string Name { get; set; } = string.Empty;

    public int Pid { get; init; }

    public int RunCount { get; set; }

    /// <summary>
    /// New instances start in ExportState.Complete unless an initializer sets another state.
    /// </summary>
    public ExportState State { get; set; } = ExportState.Complete;

    public string Statistics { get; init; }

    public ExportType Type { get; init; }

    #endregion Properties
}
