/*
 * Per-file progress of a PST scan and repair: activity text, log file details, sizes before and
 * after repair, and flags for each stage. Elapsed time runs from construction and refreshes only
 * when UpdateElapsedTime is called.
 */
using System;

namespace Data.Wrangler.API.Status
{
	public class ScanPstStatusDetails
	{

		private readonly DateTime _startTime;


		public ScanPstStatusDetails()
		{
			_startTime = DateTime.Now;
			UpdateElapsedTime();
		}

		public bool BackupCompleted { get; set; }


		public string CurrentActivity { get; set; }


		public string CurrentLogEntry { get; set; }


		public int CurrentScanNumber { get; set; }


		public string CurrentSubActivity { get; set; }


		public TimeSpan ElapsedTime { get; private set; }


		public string FilePath { get; set; }


		public string LogFilePath { get; set; }


		public long LogFileSize { get; set; }


		public long OriginalFileSize { get; set; }


		public bool Repaired { get; set; }


		public long RepairedFileSize { get; set; }


		public bool Repairing { get; set; }


		public bool ScanCancelled { get; set; }


		public bool ScanCompleted { get; set; }


		public bool ScanStarted { get; set; }


		/// <summary>
		/// Uses local DateTime.Now, so a change to the system clock shifts the result.
		/// </summary>
		public void UpdateElapsedTime()
		{
			ElapsedTime = DateTime.Now - _startTime;
		}
	}
}
