/*
 * Describes one filter with item, family and remaining counts and sizes; only the dates and
 * include flag stay settable after construction.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Filtering;

[DebuggerDisplay("{Id} {FilterType}")]
public sealed class FilterDefinition
{
	public int Count { get; init; }
	public DateTime? EndDate { get; set; }
	public int FamilyCount { get; init; }
	public long FamilySize { get; init; }
	public string? FilterType { get; init; }
	public int Id { get; init; }
	public bool? IncludeItems { get; set; }
	public int RemainingCount { get; init; }
	public long RemainingSize { get; init; }
	public long Size { get; init; }
	public DateTime? StartDate { get; set; }
	public string? Value { get; init; }
	public string? ValueHash { get; init; }
	public int ValueID { get; init; }

	/// <summary>
	/// Uses ordinal, case-sensitive string equality, so a null FilterType matches only a null name.
	/// </summary>
	public bool IsOfType(string filterName) => FilterType == filterName;
}
