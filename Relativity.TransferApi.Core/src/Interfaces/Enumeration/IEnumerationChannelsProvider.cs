using System.Threading.Channels;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	/// <summary>
	/// The channels of a parallel enumeration: nodes still to enumerate, and the result.
	/// </summary>
	internal interface IEnumerationChannelsProvider<T>
	{
		ChannelReader<T> EnumerationReader { get; }

		ChannelWriter<T> EnumerationWriter { get; }

		Channel<T> Result { get; }

		ChannelWriter<T> ResultWriter { get; }

		void TryCompleteAll();
	}
}
