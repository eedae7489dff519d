/*
 * Creates the item-report adapter for multi-item transfers. Only uploads are handled: each
 * reported destination is mapped from the storage path into the request's root destination, and
 * any other type throws NotSupportedException.
 */
using System;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines;
using CallaRo.Core.Transfer.Job;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal class JobUpdateForMultipleItemsReporterAdapterFactory : IJobUpdateForItemsReporterAdapterFactory
	{
		private readonly TransferItemsRequest _request;
		private readonly JobUpdateAdapterType _jobUpdateAdapterType;

		public JobUpdateForMultipleItemsReporterAdapterFactory(
			TransferItemsRequest request,
			JobUpdateAdapterType jobUpdateAdapterType)
		{
			_request = request;
			_jobUpdateAdapterType = jobUpdateAdapterType;
		}

		public IJobUpdateAdapter Create(PipelinePayload payload)
		{
			// The adapter is built per call, so the storage path is taken from the payload passed
			// in.
			return _jobUpdateAdapterType switch
			{
				JobUpdateAdapterType.SourceAndDestinationForUpload => new AdaptDestinationToFilesharePath(
					payload.DataLakeStoragePath.ToString(),
					_request.RootDestination),

				_ => throw new NotSupportedException($"The {_jobUpdateAdapterType} transfer type is not supported in multi-item transfer jobs")
			};
		}
	}
}
