namespace DiscoveryPortal.Domain.Messages;

/// <summary>
/// Marker for anything that can be sent on the message bus.
/// </summary>
public interface IMessage
{
}
