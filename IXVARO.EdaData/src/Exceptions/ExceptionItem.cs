/*
 * Init-only record of one processing exception: its activity, category, type, message and detail,
 * and the optional inventory, source, review and agent ids it relates to.
 */
namespace IXVARO.EdaData.Exceptions;

using System;
using System.Diagnostics;

[DebuggerDisplay("{ExceptionType}")]
public sealed class ExceptionItem
{
    #region Properties

    public Activities Activity { get; init; }

    public int? AgentInstanceId { get; init; }

    public EdaExceptionCategory Category { get; init; }

    public string Config { get; init; }

    public DateTime Created { get; init; }

    /// <summary>
    /// Message and Detail start empty rather than null.
    /// </summary>
    public string Detail { get; init; } = string.Empty;

    public EdaExceptionType ExceptionType { get; init; }

    public bool ExcludeItem { get; init; }

    public string FileRef { get; init; }

    public int Id { get; init; }

    public int? InventoryId { get; init; }

    public string Message { get; init; } = string.Empty;

    public int? ReviewId { get; init; }

    public int? SourceId { get; init; }

    /// <summary>
    /// The only settable property, so the processing session id can be assigned after the record is
    /// built.
    /// </summary>
    public int ProcSessId { get; set; }
    #endregion Properties
}
