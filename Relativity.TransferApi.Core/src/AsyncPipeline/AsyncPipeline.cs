/*
 * Runs a fixed set of stages concurrently under one cancellation token: InitAsync initializes
 * every stage in parallel, and ExecuteAsync starts every stage at once and finishes when all of
 * them have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	internal sealed class AsyncPipeline : IAsyncPipeline
	{
		private readonly IAsyncStage[] _asyncStages;
		private readonly CancellationToken _cancellationToken;

		public AsyncPipeline(IEnumerable<IAsyncStage> asyncStages, CancellationToken cancellationToken)
		{
			// Copies the sequence once; a Stack from the builder yields its stages top-first,
			// which is harmless because all stages start together.
			_asyncStages = asyncStages.ToArray();
			_cancellationToken = cancellationToken;
		}

		public Task InitAsync()
		{
			return Task.WhenAll(_asyncStages.Select(stage => stage.InitAsync(_cancellationToken)));
		}

		public async Task ExecuteAsync()
		{
			if (_asyncStages.Length == 0)
			{
				throw new InvalidOperationException("Pipeline has no stages to be started asynchronously.");
			}

			var stagesTasks = new List<Task>(_asyncStages.Length);
			stagesTasks.AddRange(_asyncStages.Select(stage => stage.StartAsync(_cancellationToken)));
			await Task.WhenAll(stagesTasks).ConfigureAwait(false);
		}
	}
}
