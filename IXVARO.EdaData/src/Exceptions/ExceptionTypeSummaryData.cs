/*
 * Count of exceptions for one type, with its description and group, as an init-only row.
 */
namespace IXVARO.EdaData.Exceptions;

using System.Diagnostics;

[DebuggerDisplay("{ExceptionType}, Count: {Count}")]
public sealed class ExceptionTypeSummaryData
{
    #region Properties

    public long Count { get; init; }

    public string Description { get; init; }

    public string ExceptionGroup { get; init; }

    public string ExceptionType { get; init; }
    #endregion Properties
}
