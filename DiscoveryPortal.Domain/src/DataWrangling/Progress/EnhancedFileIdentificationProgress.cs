/*
 * Progress report for file identification: how many files were identified, and whether the run was
 * cancelled or completed.
 */
using System;

namespace DiscoveryPortal.Domain.DataWrangling.Progress;

public sealed record EnhancedFileIdentificationProgress(
	int FilesIdentified,
	bool IdentificationCancelled,
	bool IdentificationComplete
)
{
	/// <summary>
	/// Unlike the positional members, this can be set after construction; it stays zero unless set.
	/// </summary>
	public TimeSpan IdentificationElapsedTime { get; set; } = TimeSpan.Zero;
}
