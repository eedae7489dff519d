/*
 * Progress snapshot handed to a creator monitor: the current input, output and destination mailbox
 * names, running file and byte totals, and per-input and per-output details. ZipCreator keys input
 * details by destination mailbox name and output details by output file name, so each status
 * update replaces the entry for the current pair.
 */
using System.Collections.Generic;

namespace Data.Wrangler.API.Status
{
	public class CreatorStatus
	{

		public CreatorStatus()
		{
			InputDetails = new Dictionary<string, CreatorInputDetails>();
			OutputDetails = new Dictionary<string, CreatorOutputDetails>();
		}

		public string CurrentDestinationMailboxName { get; set; }


		public string CurrentInputFile { get; set; }


		public string CurrentInputFilePath { get; set; }


		public string CurrentOutputFile { get; set; }


		public int FilesCreated { get; set; }


		/// <summary>
		///    The string key is the mailbox display name.
		/// </summary>
		public IDictionary<string, CreatorInputDetails> InputDetails { get; }


		public bool IsManyToOne { get; set; }
                   

		public IDictionary<string, CreatorOutputDetails> OutputDetails { get; }


		public long TotalBytesCreated { get; set; }


		public long TotalBytesProcessed { get; set; }


		/// <summary>
		/// Inserts a new key or replaces the existing entry, so the last details passed for a key
		/// win.
		/// </summary>
		public void AddInputDetails(string key, CreatorInputDetails details)
		{
			if (!InputDetails.ContainsKey(key))
			{
				InputDetails.Add(key, details);
				return;
			}

			InputDetails[key] = details;
		}


		public void AddOutputDetails(string key, CreatorOutputDetails details)
		{
			if (!OutputDetails.ContainsKey(key))
			{
				OutputDetails.Add(key, details);
				return;
			}

			OutputDetails[key] = details;
		}
	}
}
