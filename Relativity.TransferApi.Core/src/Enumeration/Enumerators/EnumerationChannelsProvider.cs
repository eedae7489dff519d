/*
 * Holds two node channels for an enumeration pipeline: an unbounded one for nodes waiting to be
 * enumerated, and a result channel bounded at 100 items. Writers to the result channel wait while
 * it is full, so producers slow to the consumer's pace. TryCompleteAll closes both writers
 * together.
 */
using System.Threading.Channels;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	internal sealed class EnumerationChannelsProvider : IEnumerationChannelsProvider<INode>
    {
        private readonly Channel<INode> _enumerationChannel;
        private const int _BOUNDED_CHANNEL_LIMIT = 100;
        private static readonly BoundedChannelOptions _BOUNDED_CHANNEL_OPTIONS = 
            new BoundedChannelOptions(_BOUNDED_CHANNEL_LIMIT) { FullMode = BoundedChannelFullMode.Wait };

        public EnumerationChannelsProvider()
        {
            _enumerationChannel = Channel.CreateUnbounded<INode>();
            Result = Channel.CreateBounded<INode>(_BOUNDED_CHANNEL_OPTIONS);
        }

        public ChannelReader<INode> EnumerationReader => _enumerationChannel.Reader;
        public ChannelWriter<INode> EnumerationWriter => _enumerationChannel.Writer;

        public Channel<INode> Result { get; }
        public ChannelWriter<INode> ResultWriter => Result.Writer;

        public void TryCompleteAll()
        {
            EnumerationWriter.TryComplete();
            // TryComplete returns false on a writer that is already completed instead of throwing,
            // so calling this more than once is harmless.
            ResultWriter.TryComplete();
        }
    }
}
