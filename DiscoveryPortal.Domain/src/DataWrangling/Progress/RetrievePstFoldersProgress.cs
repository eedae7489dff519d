/*
 * Progress snapshot for reading folders from PST files: file counts, folder totals, elapsed time
 * and per-file details.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Domain.DataWrangling.Progress;

public sealed record RetrievePstFoldersProgress(
	int CompletedFiles,
	int TotalFiles,
	int TotalFoldersCount,
	long TotalFoldersSize,
	TimeSpan ElapsedTime,
	IEnumerable<RetrievePstProgressDetail> ProgressDetails
)
{
	/// <summary>
	/// True only when there is work and all of it is done: 0 of 0 gives false, 3 of 3 gives true.
	/// </summary>
	public bool AllWorkCompleted => this.TotalFiles > 0 && this.CompletedFiles == this.TotalFiles;
}
