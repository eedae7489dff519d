using Data.Wrangler.API.Enums;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Whether one PST can be opened and read.
	/// </summary>
	public class PstStatusResult : BaseResult
	{
		public PstStatusResult()
		{
			Status = PstStatus.Normal;
		}

		public string FullPath { get; set; }

		public PstStatus Status { get; set; }
	}
}
