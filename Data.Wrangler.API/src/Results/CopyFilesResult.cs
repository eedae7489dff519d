/*
 * Accumulates the outcome of a file copy: a running file count and byte total that only the Add
 * methods and ResetSizeAndCount can change, plus duplicate paths and file paths grouped by
 * custodian key.
 */
using System.Collections.Generic;

namespace Data.Wrangler.API.Results
{
	public class CopyFilesResult : BaseCancellableResult
	{
		public CopyFilesResult()
		{
			DuplicateFiles = new List<string>();
			FilePathsByCustodian = new Dictionary<string, IList<string>>();
			ResetSizeAndCount();
		}

		public IList<string> DuplicateFiles { get; }


		public IDictionary<string, IList<string>> FilePathsByCustodian { get; }


		public int FilesCopied { get; private set; }


		public long TotalSize { get; private set; }


		public int UniqueDirectoriesCopied { get; set; }


		public void AddAFile(long fileSize)
		{
			FilesCopied++;
			TotalSize += fileSize;
		}


		public void AddFiles(int fileCount, long totalSize)
		{
			FilesCopied += fileCount;
			TotalSize += totalSize;
		}


		/// <summary>
		/// Leaves the duplicate list and the custodian dictionary untouched.
		/// </summary>
		public void ResetSizeAndCount()
		{
			FilesCopied = 0;
			TotalSize = 0;
		}
	}
}
