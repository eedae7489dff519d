namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Base for results that report folder and message counts for one input file.
	/// </summary>
	public abstract class BaseFolderResult : BaseCancellableResult
	{
		protected BaseFolderResult()
		{
		}


		// Total number of folders the file - can be total or selected
		public int FolderCount { get; set; }


		public string InputFilePath { get; set; }


		// Total number of messages the file - can be total or selected
		public int MessageCount { get; set; }
	}
}
