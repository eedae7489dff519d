using CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters;
using CallaRo.Core.Backend.DTO;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace CallaRo.Azure.Transfer.Tapi.ProgressAdapters
{
	internal sealed class TapiProgressToDtoAdapter : ITapiProgressToDtoAdapter
	{
		public JobStatisticsDto AdaptTapiStatistics(TransferStatistics tapiStatistics)
		{
			// The job id is taken from the engine's CorrelationId. A state type missing from the
			// state adapter's mapping throws KeyNotFoundException.
			var statistics = new TransferJobStatistics(
				tapiStatistics.CorrelationId,
				tapiStatistics.Timestamp,
				tapiStatistics.Elapsed,
				tapiStatistics.CurrentBytesTransferred,
				tapiStatistics.CurrentItemsTransferred,
				tapiStatistics.CurrentItemsFailed,
				tapiStatistics.CurrentItemsSkipped,
				tapiStatistics.CurrentTransferRateMbps,
				tapiStatistics.AverageTransferRateMbps,
				tapiStatistics.TotalBytes,
				tapiStatistics.TotalItems,
				tapiStatistics.EstimatedTime,
				TapiTransferStateAdapter.GetJobState(tapiStatistics.TransferState));

			// Sender is always TapiTransfer, so the statistics aggregator keeps a single slot for
			// all engine reports.
			return new JobStatisticsDto
			{
				Statistics = statistics,
				Sender = ProgressSource.TapiTransfer,
				PercentageProgress = tapiStatistics.PercentageProgress,
				StepState = TapiTransferStateAdapter.GetStepState(tapiStatistics.TransferState),
			};
		}

		public JobItemDto AdaptTapiTransferElement(TransferElementState elementState, JobItemsStatus status)
		{
			// ItemSize is not set here and stays at its default.
			return new JobItemDto
			{
				ItemState = new TransferItemState(
					elementState.CorrelationId,
					elementState.Timestamp,
					elementState.Source,
					elementState.Destination,
					elementState.Elapsed,
					elementState.Exception),
				Status = status,
				Sender = ProgressSource.TapiTransfer,
			};
		}
	}
}
