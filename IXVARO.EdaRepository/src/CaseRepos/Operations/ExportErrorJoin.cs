/*
 * Holds one export error as an immutable row: its category, message and detail, with the
 * inventory, source, export number, file and path it concerns. Every property is set only during
 * initialization.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using System;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

/// <summary>
/// The debugger summarizes each instance by inventory id, source id and category.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{InventoryId}, Source:{SourceId}, Category:{Category}")]
public sealed class ExportErrorJoin
{
	public ExportErrorCategory Category { get; init; }
	public string CompositeName { get; init; }
	public DateTime Created { get; init; }
	public string Detail { get; init; }
	public string ExportNumber { get; init; }
	public string Filename { get; init; }
	public int InventoryId { get; init; }
	public string Message { get; init; }
	public string Path { get; init; }
	public int SourceId { get; init; }
}
