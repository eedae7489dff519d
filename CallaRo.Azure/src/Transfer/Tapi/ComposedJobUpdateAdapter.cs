/*
 * Chains adapters so that each one receives the state returned by the one before it, in
 * constructor order.
 */
using System.Collections.Generic;
using System.Linq;
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal class ComposedJobUpdateAdapter : IJobUpdateAdapter
	{
		internal IEnumerable<IJobUpdateAdapter> Adapters { get; init; }

		public ComposedJobUpdateAdapter(params IJobUpdateAdapter[] adapters)
		{
			Adapters = adapters;
		}

		public TransferItemState Adapt(TransferItemState transferItemState)
		{
			// With no adapters, Aggregate returns the input state unchanged.
			return Adapters.Aggregate
			(
				transferItemState,
				(current, adapter) => adapter.Adapt(current)
			);
		}
	}
}
