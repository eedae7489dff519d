/*
 * Record form of the same base; FilterValue takes part in value equality, since records compare
 * their instance fields.
 */
namespace DiscoveryPortal.Domain.Messages
{
	public abstract record FilterableMessageRecord<T> : IFilterableMessage<T>
	{
		public T FilterValue { get; }

		public FilterableMessageRecord(T filterValue) => FilterValue = filterValue;

		object IFilterableMessage.FilterValue => FilterValue;
	}
}
