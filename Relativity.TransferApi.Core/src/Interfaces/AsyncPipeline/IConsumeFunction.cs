using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// The end of a pipeline (its last stage).
	/// </summary>
	internal interface IConsumeFunction<in TIn>
	{
		Task ExecuteAsync(TIn input, CancellationToken token);
	}
}
