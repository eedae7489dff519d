/*
 * Message record carrying no data, so all instances compare equal.
 */
namespace DiscoveryPortal.Domain.Messages
{
	public sealed record EngineShutdownMessage : IMessage;
}
