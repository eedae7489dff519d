/*
 * A message carrying a filter value, in an untyped form and a covariant typed form.
 */
namespace DiscoveryPortal.Domain.Messages;

public interface IFilterableMessage : IMessage
{
    object FilterValue { get; }
}

public interface IFilterableMessage<out T> : IFilterableMessage
{
    new T FilterValue { get; }
}
