/*
 * Holds a snapshot of a PST folder retrieval job's progress: file and folder counts, total folder
 * size, elapsed time and a sequence of detail records. These sit on top of the base record's Id,
 * Status, Errors and Warnings. ToString turns the snapshot into a summary line, then one
 * tab-indented line per detail.
 */
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.Jobs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DiscoveryPortal.Domain.DataWrangling.Definitions;

public sealed record RetrievePstFoldersProgressDefinition: WranglerBaseJobDefinition
{
	private readonly int completedFiles;
	private readonly TimeSpan elapsedTime;
	private readonly IEnumerable<RetrievePstProgressDetail> progressDetails;
	private readonly int totalFiles;
	private readonly int totalFoldersCount;
	private readonly long totalFoldersSize;
	public int CompletedFiles { get => completedFiles; init => completedFiles = value; }

	public TimeSpan ElapsedTime { get => elapsedTime; init => elapsedTime = value; }
	public IEnumerable<RetrievePstProgressDetail> ProgressDetails { get => progressDetails; init => progressDetails = value; }
	public int TotalFiles { get => totalFiles; init => totalFiles = value; }

	public int TotalFoldersCount { get => totalFoldersCount; init => totalFoldersCount = value; }
	public long TotalFoldersSize { get => totalFoldersSize; init => totalFoldersSize = value; }
	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		// TotalFoldersCount uses N0, so 12345 prints with group separators, such as 12,345 under
		// the current culture. TotalFoldersSize is printed as a raw byte count.
		builder.AppendLine($"Id: {Id}; Status: {Status}; ElapsedTime: {ElapsedTime}; TotalFiles: {TotalFiles}; CompletedFiles: {CompletedFiles}; TotalFoldersCount: {TotalFoldersCount:N0}; TotalFoldersSize: {TotalFoldersSize} bytes.");
		// ProgressDetails must be set before ToString runs, because Any throws
		// ArgumentNullException on null. An empty sequence gives only the summary line.
		if (ProgressDetails.Any())
			foreach (RetrievePstProgressDetail detail in ProgressDetails)
				builder.AppendLine($"\t{detail}");
		return builder.ToString();
	}
}
