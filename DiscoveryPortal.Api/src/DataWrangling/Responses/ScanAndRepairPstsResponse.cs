using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.DataWrangling.States;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
	/// <summary>
	/// Defines a response resource for wrangler scan and repair PSTs result.
	/// </summary>
	/// <param name="Status">Status of the scanner.</param>
	/// <param name="StatusText">Status text description.</param>
	/// <param name="PstStateByFilePath">All PSTs and their corresponding scan state.</param>
	/// <param name="CompletedScanCount">Number of PST scans that have completed.</param>
	/// <param name="TotalScanCount">Total number of PSTs to be scanned.</param>
	public sealed record ScanAndRepairPstsResponse(
		bool Status,
		string StatusText,
		IDictionary<string, ScanPstState> PstStateByFilePath,
		int CompletedScanCount,
		int TotalScanCount
	)
	{
		/// <summary>
		/// Paths of all PSTs to be scanned.
		/// </summary>
		public IEnumerable<string> PstFilePaths => PstStateByFilePath.Keys.ToList();
		
		/// <summary>
		/// Create a new response from result.
		/// </summary>
		/// <param name="result">Result to pull data from.</param>
		/// <param name="status">Status of the scanner.</param>
		/// <param name="statusText">Status text description.</param>
		/// <returns>New response from <paramref name="result"/> and <paramref name="status"/>.</returns>
		public static ScanAndRepairPstsResponse Create(
			WranglerScanAndRepairPstsResult? result,
			bool status,
			string statusText
		)
		{
			// A null result, or one without a state map, gets an empty dictionary, so PstFilePaths
			// yields an empty list instead of throwing on a missing map.
			IDictionary<string, ScanPstState> pstStateByFilePath =
				result?.PstStateByFilePath 
				?? new Dictionary<string, ScanPstState>();
			
			// Status and text come from the caller, not the result, so a response can report
			// scanner state before any result exists; the counts fall back to zero together with
			// the map, e.g. a null result gives 0 of 0 scans.
			return new(
				Status: status,
				StatusText: statusText,
				PstStateByFilePath: pstStateByFilePath,
				CompletedScanCount: result?.CompletedScanCount ?? 0,
				TotalScanCount: result?.TotalScanCount ?? 0
			);
		}
	}
}
