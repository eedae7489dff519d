/*
 * Terminal stage: drains the preceding stage's output and hands each item, in arrival order, to
 * the consume function, awaiting each call before reading the next; it needs no initialization.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal class FinalizeStage<TIn> : IAsyncStage
	{
		private readonly IOutputAsyncStage<TIn> _input;
		private readonly IConsumeFunction<TIn> _consumeFunction;

		public FinalizeStage(IOutputAsyncStage<TIn> input, IConsumeFunction<TIn> consumeFunction)
		{
			_input = input;
			_consumeFunction = consumeFunction;
		}

		public Task InitAsync(CancellationToken token)
		{
			return Task.CompletedTask;
		}

		public async Task StartAsync(CancellationToken token)
		{
			await using IAsyncEnumerator<TIn> input = _input.ReadFromOutputAsync(token).GetAsyncEnumerator();
			// Ends once the upstream channel is completed and empty, or early on cancellation; the
			// enumerator is disposed either way.
			while (await input.MoveNextAsync())
			{
				var currentValue = input.Current;
				await _consumeFunction.ExecuteAsync(currentValue, token).ConfigureAwait(false);
			}
		}
	}
}
