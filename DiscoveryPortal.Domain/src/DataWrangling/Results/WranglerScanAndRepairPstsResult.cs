/*
 * Result of scanning and repairing PST files: the shared outcome, each file path's scan state, and
 * completed versus total scan counts.
 */
using System.Collections.Generic;
using DiscoveryPortal.Domain.DataWrangling.States;

namespace DiscoveryPortal.Domain.DataWrangling.Results;

public sealed record WranglerScanAndRepairPstsResult(
	bool Success,
	string Errors,
	IEnumerable<string> Warnings,
	IDictionary<string, ScanPstState> PstStateByFilePath,
	int CompletedScanCount,
	int TotalScanCount
) : BaseResult(Success, Errors, Warnings);
