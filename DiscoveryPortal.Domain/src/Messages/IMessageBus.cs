/*
 * Sends messages to listeners; Subscribe accepts untyped or typed listeners, but Unsubscribe
 * accepts only typed ones.
 */
namespace DiscoveryPortal.Domain.Messages
{
    public interface IMessageBus
    {
        void SendMessage<T>(T message) where T : IMessage;

        void Subscribe(IMessageListener handler);

        void Subscribe<T>(IMessageListener<T> handler) where T : IMessage;

        void Unsubscribe<T>(IMessageListener<T> handler) where T : IMessage;
    }
}
