using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;

namespace Relativity.TransferApi.Core.AsyncPipeline
{
	/// <summary>
	/// Middle stage: reads the preceding stage's output, passes each item through the transform
	/// function and writes the result to its own output channel.
	/// </summary>
	internal class TransformStage<TIn, TOut> : IOutputAsyncStage<TOut>
	{
		private readonly IOutputAsyncStage<TIn> _input;
		private readonly ITransformFunction<TIn, TOut> _transformFunction;
		private readonly Channel<TOut> _outputChannel;

		public TransformStage(IOutputAsyncStage<TIn> input, ITransformFunction<TIn, TOut> transformFunction, int bufferCapacity)
		{
			_input = input;
			_transformFunction = transformFunction;
			_outputChannel = ChannelExtensions.CreateChannel<TOut>(bufferCapacity, singleReader: true, singleWriter: true);
		}

		public Task InitAsync(CancellationToken token)
		{
			return Task.CompletedTask;
		}

		public IAsyncEnumerable<TOut> ReadFromOutputAsync(CancellationToken cancellationToken)
		{
			return _outputChannel.ToAsyncEnumerable(cancellationToken);
		}

		public async Task StartAsync(CancellationToken token)
		{
			try
			{
				await using IAsyncEnumerator<TIn> input = _input.ReadFromOutputAsync(token).GetAsyncEnumerator();
				while (await input.MoveNextAsync())
				{
					TOut output = await _transformFunction.ExecuteAsync(input.Current, token).ConfigureAwait(false);
					await _outputChannel.Writer.WriteAsync(output, token).ConfigureAwait(false);
				}
			}
			finally
			{
				// Completing lets the next stage finish when this one fails or is cancelled.
				_outputChannel.Writer.Complete();
			}
		}
	}
}
