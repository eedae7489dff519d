using System.Collections.Generic;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// A stage whose output the next stage reads.
	/// </summary>
	internal interface IOutputAsyncStage<out TOut> : IAsyncStage
	{
		IAsyncEnumerable<TOut> ReadFromOutputAsync(CancellationToken cancellationToken);
	}
}
