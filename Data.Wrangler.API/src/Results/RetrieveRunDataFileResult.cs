using Data.Wrangler.API.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The run data read back from a run-data file.
	/// </summary>
	public class RetrieveRunDataFileResult : BaseResult
	{
		public RunData RunData { get; set; }
	}
}
