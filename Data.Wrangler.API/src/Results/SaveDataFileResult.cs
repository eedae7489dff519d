namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The data file written: its name and size.
	/// </summary>
	public class SaveDataFileResult : BaseResult
	{
		public string FileName { get; set; }

		public long FileSize { get; set; }
	}
}
