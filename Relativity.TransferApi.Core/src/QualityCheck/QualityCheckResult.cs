/*
 * Counters summarising a quality-check comparison of source and destination: totals per side,
 * checksum mismatches, and items present on only one side; each starts at zero.
 */
namespace Relativity.TransferApi.Core.QualityCheck
{
	class QualityCheckResult
	{
		public long TotalFilesOnSourceSide { get; set; }
		public long TotalDirectoriesOnSourceSide { get; set; }
		public long TotalFilesOnDestinationSide { get; set; }
		public long TotalDirectoriesOnDestinationSide { get; set; }
		public long TotalChecksumMismatch { get; set; }
		public long TotalItemsFoundOnSourceButMissingOnDestination { get; set; }
		public long TotalItemsFoundOnDestinationButMissingOnSource { get; set; }
	}
}
