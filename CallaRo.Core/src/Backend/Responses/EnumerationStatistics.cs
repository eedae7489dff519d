/*
 * Holds three mutable counts: files, total size and empty directories.
 */
namespace CallaRo.Core.Backend.Responses
{
	internal class EnumerationStatistics
	{
		public long TotalFiles { get; set; }
		public long TotalSize { get; set; }
		public long TotalEmptyDirectories { get; set; }
	}
}
