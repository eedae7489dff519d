/*
 * Holds a snapshot of a PST scan job's progress: completed and repaired file counts, elapsed time
 * and a sequence of scan detail records, alongside the base record's Id and Status. ToString
 * renders this as text.
 */
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.Jobs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DiscoveryPortal.Domain.DataWrangling.Definitions;

public sealed record ScanPstProgressDefinition : WranglerBaseJobDefinition
{
	private readonly TimeSpan elapsedTime;
	private readonly int filesCompleted;
	private readonly int filesRepaired;
	private readonly IEnumerable<ScanProgressDetail> progressDetails;
	public TimeSpan ElapsedTime { get => elapsedTime; init => elapsedTime = value; }
	public int FilesCompleted { get => filesCompleted; init => filesCompleted = value; }
	public int FilesRepaired { get => filesRepaired; init => filesRepaired = value; }
	public IEnumerable<ScanProgressDetail> ProgressDetails { get => progressDetails; init => progressDetails = value; }
	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		// The summary line comes first, and each detail follows on its own tab-indented line using
		// that detail's own ToString.
		builder.AppendLine($"Id: {Id}; Status: {Status}; ElapsedTime: {ElapsedTime}; FilesCompleted: {FilesCompleted}; FilesRepaired: {FilesRepaired}.");
		// ProgressDetails must be non-null here, because Any throws on null.
		if (ProgressDetails.Any())
			foreach (ScanProgressDetail detail in ProgressDetails)
				builder.AppendLine($"\t{detail}");
		return builder.ToString();
	}
}
