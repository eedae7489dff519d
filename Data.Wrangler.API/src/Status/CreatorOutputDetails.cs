using System.Collections.Generic;

namespace Data.Wrangler.API.Status
{
	/// <summary>
	/// Per-output progress. One instance covers all the split ZIPs made from one input file.
	/// </summary>
	public class CreatorOutputDetails
	{
		public CreatorOutputDetails()
		{
			OutputFilePaths = new List<string>();
		}

		public long CurrentFileBytesWritten { get; set; }


		/// <summary>
		///    If the input file is considered complete, the
		///    output file might not be. This property is to
		///    let the accumulating status processor know that
		///    we really are done.
		/// </summary>
		public bool OutputFileCompleted { get; set; }


		public IList<string> OutputFilePaths { get; }


		public int OutputFilesCreated { get; set; }


		public long TotalBytesWritten { get; set; }
         

		public bool ZipFileSaveStarted { get; set; }


		/// <summary>
		/// Ignores a path already present, so repeated status calls inside the split loop do not
		/// add the same path twice.
		/// </summary>
		public void AddOutputFilePath(string filePath)
		{
			if (OutputFilePaths.Contains(filePath))
			{
				return;
			}

			OutputFilePaths.Add(filePath);
		}
	}
}
