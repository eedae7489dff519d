/*
 * Per-file progress of folder enumeration. The start time is fixed at construction, and
 * ElapsedTime only changes when UpdateElapsedTime is called, so callers refresh it before reading.
 */
using System;

namespace Data.Wrangler.API.Status
{
	public class GetFoldersDetails
	{

		private readonly DateTime _startTime;


		public GetFoldersDetails()
		{
			_startTime = DateTime.Now;
			UpdateElapsedTime();
		}

		public string CurrentFile { get; set; }


		public string CurrentFolder { get; set; }


		public int CurrentFolderMessages { get; set; }


		public long CurrentFolderSize { get; set; }


		public TimeSpan ElapsedTime { get; private set; }


		public bool FileCancelled { get; set; }


		public bool FileCompleted { get; set; }


		public int FileFoldersCount { get; set; }


		public long FileFoldersSize { get; set; }


		public void UpdateElapsedTime()
		{
			ElapsedTime = DateTime.Now - _startTime;
		}
	}
}
