using System.Collections.Generic;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// The source of a pipeline (its first stage).
	/// </summary>
	internal interface IPullFunction<out TOut>
	{
		IAsyncEnumerable<TOut> ExecuteAsync(CancellationToken token);
	}
}
