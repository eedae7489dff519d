using System;
using System.Text;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Outcome of one SCANPST.EXE run on one PST.
	/// </summary>
	public class ScanPstResult : BaseCancellableResult
	{
		public ScanPstResult()
		{
			LogFileEncoding = Encoding.Unicode;
		}

		public bool BackupCompleted { get; set; }

		public int ExitCode { get; set; }

		public Guid Guid { get; set; }

		/// <summary>
		/// The encoding of the log file SCANPST.EXE writes beside the PST.
		/// </summary>
		public Encoding LogFileEncoding { get; set; }

		public bool ScanFinished { get; set; }

		public string StdError { get; set; }

		public string StdOutput { get; set; }

		public bool ValidPst { get; set; }
	}
}
