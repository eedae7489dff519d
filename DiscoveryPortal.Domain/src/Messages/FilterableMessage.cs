/*
 * Class base storing a read-only filter value, exposed typed and, through the non-generic
 * interface, as object.
 */
namespace DiscoveryPortal.Domain.Messages
{
	public abstract class FilterableMessage<T> : IFilterableMessage<T>
	{
		public T FilterValue { get; }

		public FilterableMessage(T filterValue) => FilterValue = filterValue;

		object IFilterableMessage.FilterValue => FilterValue;
	}
}
