/*
 * Extends the shared result with a flag that is set when the operation was cancelled.
 */
namespace Data.Wrangler.API.Results
{
	public abstract class BaseCancellableResult : BaseResult
	{

		protected BaseCancellableResult()
		{
		}


		public bool Cancelled { get; set; }
	}
}
