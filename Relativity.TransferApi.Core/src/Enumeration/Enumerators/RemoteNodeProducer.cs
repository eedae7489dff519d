/*
 * Expands one node by listing its children from the remote file system and routes each child by
 * kind. Directories that are not empty go to the enumeration channel to be expanded later, while
 * files and empty directories go to the result channel. A connection reset during listing becomes
 * a SocketConnectionException, and any other failure is logged and rethrown unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Nodes;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;
using ResourcesP = Relativity.TransferApi.Core.Properties.Resources;

namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	internal sealed class RemoteNodeProducer : IProducer<INode>
	{
		private readonly IEnumerationChannelsProvider<INode> _enumerationChannelsProvider;
		private readonly ILogger _logger;
		private readonly IRemoteFileSystem _remoteFileSystem;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteNodeProducer"/> class.
		/// </summary>
		/// <param name="remoteFileSystem">Remote file system.</param>
		/// <param name="enumerationChannelsProvider">Enumeration channels provider.</param>
		/// <param name="logger">Logger.</param>
		public RemoteNodeProducer(
			IRemoteFileSystem remoteFileSystem,
			IEnumerationChannelsProvider<INode> enumerationChannelsProvider,
			ILogger logger)
		{
			_remoteFileSystem = remoteFileSystem;
			_enumerationChannelsProvider = enumerationChannelsProvider;
			_logger = logger;
		}

		/// <summary>
		/// Produces items.
		/// </summary>
		/// <param name="inputNode">Input node.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns><see cref="Task"/>.</returns>
		public async Task ProduceAsync(INode inputNode, CancellationToken cancellationToken)
		{
			try
			{
				var asyncEnumerator = GetAsyncEnumerator(inputNode, cancellationToken);
				await foreach (var node in asyncEnumerator.WithCancellation(cancellationToken))
				{
					await WriteToChannel(node, cancellationToken).ConfigureAwait(false);
				}
				
			}
			catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
			{
				var exception = new SocketConnectionException(ResourcesP.SocketConnectionClosed, e);
				_logger.Error(exception, "Connection has been closed during remote enumeration.");
				throw exception;
			}
			catch (System.Exception ex)
			{
				_logger.Error(ex, ResourcesP.UnhandledProducerException);
				throw;
			}
		}

		private IAsyncEnumerable<INode> GetAsyncEnumerator(INode inputNode, CancellationToken cancellationToken)
		{
			return _remoteFileSystem.GetAsyncEnumerator(inputNode, cancellationToken);
		}

		private async Task WriteToChannel(INode inputNode, CancellationToken cancellationToken)
		{
			var selectedChannelWriter = SelectChannelToWriteTo(inputNode);
			// WaitToWriteAsync returns false once the channel is completed for writing, and in
			// that case the child is dropped without an error.
			if (await selectedChannelWriter.WaitToWriteAsync(cancellationToken).ConfigureAwait(false))
			{
				await selectedChannelWriter.WriteAsync(inputNode, cancellationToken).ConfigureAwait(false);
			}
		}

		private ChannelWriter<INode> SelectChannelToWriteTo(INode inputNode)
		{
			// Example: a folder that holds entries goes to the enumeration writer, while a file or
			// a folder with no entries goes to the result writer.
			if (!inputNode.IsFile() && !NodeHelpers.IsEmptyDirectory(inputNode))
			{
				return _enumerationChannelsProvider.EnumerationWriter;
			}

			return _enumerationChannelsProvider.ResultWriter;
		}
	}
}
