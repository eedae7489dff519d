/*
 * Aggregate progress of scanning PST files, with per-file details keyed by Guid and counts of
 * completed and repaired files.
 */
using System;
using System.Collections.Generic;

namespace Data.Wrangler.API.Status
{
	public class ScanPstStatus
	{
		public ScanPstStatus()
		{
			Details = new Dictionary<Guid, ScanPstStatusDetails>();
		}


		public IDictionary<Guid, ScanPstStatusDetails> Details { get; }

		public int FilesCompleted { get; set; }


		public int FilesRepaired { get; set; }


		/// <summary>
		/// Also true when both counts are still zero, before TotalFiles is set.
		/// </summary>
		public bool ScanCompleted => FilesCompleted == TotalFiles;


		public int TotalFiles { get; set; }


		public void AddDetails(Guid id, ScanPstStatusDetails details)
		{
			if (!Details.ContainsKey(id))
			{
				Details.Add(id, details);
				return;
			}

			Details[id] = details;
		}
	}
}
