/*
 * A listener exposing a filter value; the generic form ties its filter type to the filter type of
 * the message.
 */
namespace DiscoveryPortal.Domain.Messages;

public interface IFilteredMessageListener : IMessageListener
{
    object FilterValue { get; }
}

public interface IFilteredMessageListener<in TMessage, out TFilterValue> : IFilteredMessageListener, IMessageListener<TMessage>
    where TMessage : IFilterableMessage<TFilterValue>
{
    new TFilterValue FilterValue { get; }
}
