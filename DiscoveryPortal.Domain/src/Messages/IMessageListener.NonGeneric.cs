namespace DiscoveryPortal.Domain.Messages;

/// <summary>
/// Non-generic base of every message listener, so the bus can hold listeners of any message type.
/// </summary>
public interface IMessageListener
{
}
