/*
 * Creates the transfer-level update adapter for multi-item transfers. Only uploads are supported,
 * and their destinations are mapped from the payload's storage path to the request's Destination.
 */
using System;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines;
using CallaRo.Core.Transfer.Job;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal sealed class JobUpdateForMultipleItemsTransferAdapterFactory : IJobUpdateForTransferAdapterFactory
	{
		private readonly TransferItemsRequest _request;
		private readonly JobUpdateAdapterType _jobUpdateAdapterType;

		public JobUpdateForMultipleItemsTransferAdapterFactory(
			TransferItemsRequest request,
			JobUpdateAdapterType jobUpdateAdapterType)
		{
			_request = request;
			_jobUpdateAdapterType = jobUpdateAdapterType;
		}

		public IJobUpdateAdapter Create(PipelinePayload payload)
		{
			string storagePath = payload.DataLakeStoragePath.ToString();
			// Unlike the multi-item reporter factory, this uses Destination rather than
			// RootDestination. Any other type throws NotSupportedException.
			return _jobUpdateAdapterType switch
			{
				JobUpdateAdapterType.SourceAndDestinationForUpload => new AdaptDestinationToFilesharePath(storagePath,
					_request.Destination),

				_ => throw new NotSupportedException($"The {_jobUpdateAdapterType} transfer type is not supported in multi-item transfer jobs")
			};
		}
	}
}
