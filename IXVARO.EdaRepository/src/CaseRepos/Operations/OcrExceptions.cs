using System.Diagnostics;
using IXVARO.EdaData;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

/// <summary>
/// Pairs a field with how many exceptions it has, for per-field exception counts.
/// </summary>
[DebuggerDisplay("{SourceId}")]
public sealed class SourceIdInformation
{
	/// <summary>
	/// A field or datapoint being extracted by a batch.
	/// </summary>
	public int SourceId { get; set; }

	/// <summary>
	/// The number of exceptions for the field.
	/// </summary>
	public int SourceIdCount { get; set; }
}

/// <summary>
/// Describes one OCR exception; Category, Id and Type must be set when created, while SourceId may
/// be left null.
/// </summary>
[DebuggerDisplay("{Id}, SourceID: {SourceIdDisplay}")]
public sealed class OcrExceptionInfo
{
	/// <summary>
	/// The exception type.
	/// </summary>
	public required EdaExceptionCategory Category { get; init; }

	/// <summary>
	/// Id of the OCR exception.
	/// </summary>
	public required int Id { get; init; }

	/// <summary>
	/// A field or datapoint being extracted by a batch.
	/// </summary>
	public int? SourceId { get; init; }

	/// <summary>
	/// The OCR exception type.
	/// </summary>
	public required EdaExceptionType Type { get; init; }

	/// <summary>
	/// Shown in the debugger display so an exception with no field reads as such rather than as an
	/// empty value.
	/// </summary>
	private string SourceIdDisplay => SourceId?.ToString() ?? "No SourceId";
}
