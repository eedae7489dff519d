/*
 * Runs an enumeration job while two fixed observers are subscribed to it, one for statistics and
 * one for size buckets.
 */
namespace Relativity.TransferApi.Core.Enumeration
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	using TransferApi.Core.Enumeration.Dto;
	using TransferApi.Core.Interfaces.Enumeration;

	internal class EnumerationEngine : IEnumerationEngine
	{
		private readonly IObserver<EnumerationStatistic> _enumerationObserver;
		private readonly IObserver<IBucketsProvider> _bucketsObserver;

		public EnumerationEngine(
			IObserver<EnumerationStatistic> enumerationObserver,
			IObserver<IBucketsProvider> bucketsObserver)
		{
			_enumerationObserver = enumerationObserver;
			_bucketsObserver = bucketsObserver;
		}

		public async Task<EnumerationResult> ExecuteAsync(IEnumerationJob enumerationJob, CancellationToken cancellationToken)
		{
			// Both subscriptions are disposed when the job's task finishes or throws, so the
			// observers receive only events raised during this run.
			using (enumerationJob.Subscribe(_enumerationObserver))
			using (enumerationJob.Subscribe(_bucketsObserver))
			{
				return await enumerationJob.ExecuteAsync(cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
