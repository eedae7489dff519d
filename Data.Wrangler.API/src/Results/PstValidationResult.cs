using Data.Wrangler.API.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The PSTs sorted by status into valid, corrupt and in use.
	/// </summary>
	public class PstValidationResult : BaseResult
	{
		public PstValidationData ValidationData { get; set; }
	}
}
