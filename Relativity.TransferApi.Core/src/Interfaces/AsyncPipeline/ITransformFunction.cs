using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// Turns each item of a stage into one item of the next.
	/// </summary>
	internal interface ITransformFunction<in TIn, TOut>
	{
		Task<TOut> ExecuteAsync(TIn item, CancellationToken token);
	}
}
