/*
 * Assembles the telemetry producers for a single transfer. Metric producers are delegated to the
 * hardware provider. Event producers snapshot the machine, Transfer API, transfer and Relativity
 * contexts and wrap each one twice, once in a legacy producer and once in a current producer. An
 * HTTP statistics producer is added last, fed by the observable injected into this provider. The
 * contexts are gathered once, before the first producer is yielded, and the same objects go to the
 * legacy and current producers, so both describe the same snapshot.
 */
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Relativity.TransferApi.Core.Telemetry.Providers
{
	internal class MetricProducersProvider : IMetricProducersProvider
	{
		private readonly IHardwareMetricProducersProvider _hardwareMetricProducersProvider;
		private readonly IMachineContextProvider _machineContextProvider;
		private readonly ITransferApiContextProvider _transferApiContextProvider;
		private readonly ITransferContextProvider _transferContextProvider;
		private readonly RelativityContext _relativityContext;
		private readonly IObservable<HttpStatistics> _httpStatisticsObservable;
		private readonly ITimeProvider _timeProvider;

		public MetricProducersProvider(IHardwareMetricProducersProvider hardwareMetricProducersProvider, IMachineContextProvider machineContextProvider,
			ITransferApiContextProvider transferApiContextProvider, ITransferContextProvider transferContextProvider, ITimeProvider timeProvider,
			RelativityContext relativityContext, IObservable<HttpStatistics> httpStatisticsObservable)
		{
			_hardwareMetricProducersProvider = hardwareMetricProducersProvider;
			_machineContextProvider = machineContextProvider;
			_transferApiContextProvider = transferApiContextProvider;
			_transferContextProvider = transferContextProvider;
			_timeProvider = timeProvider;
			_relativityContext = relativityContext;
			_httpStatisticsObservable = httpStatisticsObservable;
		}

		public IEnumerable<IMetricProducer> CreateMetricProducers(ITransfer transfer)
		{
			// ToArray runs the lazy hardware iterator exactly once, so enumerating the returned
			// sequence again reuses the same producer instances instead of building new ones.
			return _hardwareMetricProducersProvider.Create(transfer.CorrelationId).ToArray();
		}

		/// <summary>
		/// As an iterator, this does no work at call time. The context lookups below run when
		/// enumeration starts, and again on each new enumeration. A bad transfer direction
		/// therefore throws at that point, not here.
		/// </summary>
		public IEnumerable<IEventProducer> CreateEventProducers(ITransfer transfer)
		{
			MachineContext machineContext = _machineContextProvider.GetContext(GetMachineLocalNode(transfer));
			TransferApiContext transferApiContext = _transferApiContextProvider.GetContext();
			TransferContext transferContext = _transferContextProvider.GetContext(transfer);

			// Each producer reads UtcNow on its own, so timestamps can differ slightly from one
			// producer to the next.
			yield return new LegacyMachineContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, machineContext);
			yield return new LegacyRelativityContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, _relativityContext);
			yield return new LegacyTransferApiContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, transferApiContext);
			yield return new LegacyTransferContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, transferContext);

			yield return new MachineContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, machineContext);
			yield return new RelativityContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, _relativityContext);
			yield return new TransferApiContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, transferApiContext);
			yield return new TransferContextEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, transferContext);

			// Every HTTP statistics producer made by this provider receives the same observable
			// instance.
			yield return new HttpStatisticsEventProducer(transfer.CorrelationId, _timeProvider.UtcNow, _httpStatisticsObservable);
		}

		/// <summary>
		/// Picks the node on this machine's side of the transfer: the first source node for an
		/// upload, or the destination for a download. First throws InvalidOperationException if
		/// Source is empty. Any other direction throws InvalidEnumArgumentException.
		/// </summary>
		private INode GetMachineLocalNode(ITransfer transfer)
		{
			switch (transfer.Direction)
			{
				case TransferDirection.Upload:
					return transfer.Source.First();
				case TransferDirection.Download:
					return transfer.Destination;
				default:
					throw new InvalidEnumArgumentException("Direction");
			}
		}
	}
}
