/*
 * One exception type's message with a count, details and an ordering value, all fixed at creation.
 */
namespace IXVARO.EdaData.Exceptions;
using System.Diagnostics;

[DebuggerDisplay("{ExceptionType}")]
public sealed class ExceptionDetailData
{
    public int ExceptionOrder { get; init; }

    public string ExceptionType { get; init; }

    public string Message { get; init; }

    public int MessageCount { get; init; }

    public string MessageDetails { get; init; }
}
