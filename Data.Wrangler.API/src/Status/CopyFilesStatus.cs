/*
 * Copy progress snapshot: set CurrentFileSize for each file, then AddCurrentFile adds one to the
 * count and that size to the byte total.
 */
namespace Data.Wrangler.API.Status
{
	public class CopyFilesStatus
	{
		public CopyFilesStatus()
		{
			FilesCopied = 0;
			FilesCopiedSize = 0;
		}


		public long CurrentFileSize { get; set; }


		public string CurrentFullPath { get; set; }


		public int FilesCopied { get; set; }


		public long FilesCopiedSize { get; private set; }


		public void AddCurrentFile()
		{
			FilesCopied++;
			FilesCopiedSize += CurrentFileSize;
		}
	}
}
