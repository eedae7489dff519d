/*
 * A typed listener whose Handle receives messages of T; it is contravariant in T.
 */
namespace DiscoveryPortal.Domain.Messages;

public interface IMessageListener<in T> : IMessageListener where T : IMessage
{
    void Handle(T message);
}
