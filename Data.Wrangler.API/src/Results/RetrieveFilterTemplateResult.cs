using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The filter template read back from a filter-template file.
	/// </summary>
	public class RetrieveFilterTemplateResult : BaseResult
	{
		public IFilterTemplateData FilterTemplateData { get; set; }
	}
}
