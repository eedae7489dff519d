using System.Collections.Generic;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Repairs of the corrupt PSTs and their status checks afterwards.
	/// </summary>
	public class RepairAndRevalidateResult : BaseCancellableResult
	{
		public RepairAndRevalidateResult()
		{
			ScanPstResults = new Dictionary<string, ScanPstResult>();
		}

		public int CompletedScanCount { get; set; }

		/// <summary>
		/// The scan results, by PST file path.
		/// </summary>
		public IDictionary<string, ScanPstResult> ScanPstResults { get; set; }

		public int TotalScanCount { get; set; }
	}
}
