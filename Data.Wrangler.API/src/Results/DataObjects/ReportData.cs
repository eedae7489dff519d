namespace Data.Wrangler.API.Results.DataObjects
{
	/// <summary>
	/// One report file written: where, how big, and whether it replaced an existing file.
	/// </summary>
	public class ReportData
	{
		public ReportData(string fullFilePath, long fileSize, bool overwritten)
		{
			FullFilePath = fullFilePath;
			FileSize = fileSize;
			Overwritten = overwritten;
		}

		public string FullFilePath { get; }

		public long FileSize { get; }

		public bool Overwritten { get; }
	}
}
