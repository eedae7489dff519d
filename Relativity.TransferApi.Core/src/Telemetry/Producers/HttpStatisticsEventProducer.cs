/*
 * Emits at most one HTTP statistics event, built from the first statistics whose Module matches
 * the file transfer label.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <inheritdoc cref="EventProducerBase" />
	internal class HttpStatisticsEventProducer : EventProducerBase
	{
		public HttpStatisticsEventProducer(Guid correlationId, DateTime timestamp,
			IObservable<HttpStatistics> httpStatisticsObservable)
		{
			// The timestamp comes from the constructor, not the moment the statistics arrive;
			// later matching statistics are ignored.
			EventProducer = httpStatisticsObservable
				.Where(ts => ts.Module == "File Transfer HTTP statistics")
				.Take(1)
				.Select(x => new HttpStatisticsEvent(correlationId, timestamp,
					x.SuccessfulRequestsCount, x.TotalRequestsCount, x.TotalRequestsLength));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
