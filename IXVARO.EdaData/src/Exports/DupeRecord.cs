/*
 * Packs duplicate data into one seven-field vertical-tab string and back: ParseDupData reads the
 * has-duplicate flag, parent id, parent name, parent path, custodian names, custodian paths and
 * re-export flag in that order. ToString writes them in the same order, with each flag as 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVARO.EdaData.Exports;

[DebuggerDisplay("DupParentID:{DupParentId}, ParentName:{DupParentName}")]
public sealed class DupeRecord
{
	public ICollection<string> DupCustodianNamesCollection =>
		!string.IsNullOrWhiteSpace(DupCustodianNames) ? DupCustodianNames.Split(';') : Array.Empty<string>();

	public ICollection<string> DupCustodianPathsCollection =>
		!string.IsNullOrWhiteSpace(DupCustodianPaths) ? DupCustodianPaths.Split(';') : Array.Empty<string>();

	public string DupCustodianNames { get; set; } = string.Empty;
	public string DupCustodianPaths { get; set; } = string.Empty;
	public int DupParentId { get; set; }
	public string DupParentName { get; set; } = string.Empty;
	public string DupParentPath { get; set; } = string.Empty;
	public bool HasDuplicate { get; set; }
	public bool ReExportDupData { get; set; }

	/// <summary>
	/// Produces "0\v0\v\v\v\v\v1". IsEmptyDupData does not treat that as empty, so parsing it gives
	/// back a record with only ReExportDupData set.
	/// </summary>
	public static string GetReExportDupData() => new DupeRecord { ReExportDupData = true }.ToString();

	/// <summary>
	/// The literal is ToString of a fresh DupeRecord: 0, 0, four empty fields, then 0.
	/// </summary>
	public static bool IsEmptyDupData(string? dupData) => string.IsNullOrWhiteSpace(dupData) || dupData == "0\v0\v\v\v\v\v0";

	public static DupeRecord ParseDupData(string? dupData)
	{
		if (IsEmptyDupData(dupData)) return new DupeRecord();

		var parts = dupData!.Split('\v');
		return new DupeRecord
		{
			HasDuplicate = parts[0] == "1",
			DupParentId = Int32.Parse(parts[1]),
			DupParentName = parts[2],
			DupParentPath = parts[3],
			DupCustodianNames = parts[4],
			DupCustodianPaths = parts[5],
			ReExportDupData = parts[6] == "1"
		};
	}

	public override string ToString() => String.Join("\v",
		HasDuplicate ? 1 : 0,
		DupParentId,
		DupParentName,
		DupParentPath,
		DupCustodianNames,
		DupCustodianPaths,
		ReExportDupData ? 1 : 0);
}
