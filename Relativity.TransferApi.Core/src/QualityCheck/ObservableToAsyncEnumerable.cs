/*
 * Bridges the transfer's push-based progress stream into a pull-based async sequence through a
 * channel. The constructor subscribes once, drops Statistics and TransferRestarted events, and
 * writes the rest into the channel, awaiting each write. Completion of the stream completes the
 * channel, and an error from the stream completes it with that error. ExecuteAsync only reads the
 * channel and does not resubscribe.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.AsyncPipeline;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers;

namespace Relativity.TransferApi.Core.QualityCheck
{
	class ObservableToAsyncEnumerable : IPullFunction<TransferProgress>
	{
		private readonly Channel<TransferProgress> _channel;

		public ObservableToAsyncEnumerable(ITransfer transfer)
		{
			_channel = ChannelExtensions.CreateChannel<TransferProgress>(0);

			transfer.Where(tp => tp.Type != TransferProgressType.Statistics && tp.Type != TransferProgressType.TransferRestarted)
				.SubscribeAsync(async tp =>
				{
					await _channel.Writer.WriteAsync(tp).ConfigureAwait(false);
				}
				, () =>
				{
					_channel.Writer.Complete();
				}
				, error => _channel.Writer.Complete(error));
		}

		public IAsyncEnumerable<TransferProgress> ExecuteAsync(CancellationToken token)
		{
			return _channel.ToAsyncEnumerable(token);
		}
	}
}
