/*
 * Chooses one fileshare path from the request by adapter type and builds a single adapter. That
 * adapter rewrites either the source, for downloads, or the destination, for uploads, from the
 * payload's storage path. Unlike the items reporter factory, it applies no local-path rewrite and
 * no composition.
 */
using System;
using System.Collections.Generic;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal sealed class JobUpdateForTransferAdapterFactory : IJobUpdateForTransferAdapterFactory
	{
		/// <summary>
		/// Only three types are keyed here; any other type fails at this lookup with
		/// KeyNotFoundException before reaching the switch default.
		/// </summary>
		private static readonly IDictionary<JobUpdateAdapterType, Func<TransferSingleItemRequest, PathBase>> _GET_FILESHARE_PATH_FUNCTIONS =
			new Dictionary<JobUpdateAdapterType, Func<TransferSingleItemRequest, PathBase>>
			{
				{JobUpdateAdapterType.DestinationForUpload, r => r.Destination},
				{JobUpdateAdapterType.SourceForDownloadDirectory, r => r.Source},
				{JobUpdateAdapterType.SourceForDownloadFile, GetFilesharePath},
			};

		private readonly JobUpdateAdapterType _jobUpdateAdapterType;
		private readonly TransferSingleItemRequest _request;

		public JobUpdateForTransferAdapterFactory(TransferSingleItemRequest request,
			JobUpdateAdapterType jobUpdateAdapterType)
		{
			_request = request;
			_jobUpdateAdapterType = jobUpdateAdapterType;
		}

		public IJobUpdateAdapter Create(PipelinePayload payload)
		{
			string storagePath = payload.DataLakeStoragePath.ToString();
			PathBase filesharePath = _GET_FILESHARE_PATH_FUNCTIONS[_jobUpdateAdapterType].Invoke(_request);
			IJobUpdateAdapter itemsReporterAdapter;
			switch (_jobUpdateAdapterType)
			{
				// For file downloads, the path given is already the source's parent directory. The
				// adapter drops one more segment, so the storage path maps to the level above that
				// parent.
				case JobUpdateAdapterType.SourceForDownloadFile:
					itemsReporterAdapter = new AdaptSourceToFilesharePath(storagePath, filesharePath);
					break;
				case JobUpdateAdapterType.SourceForDownloadDirectory:
					itemsReporterAdapter = new AdaptSourceToFilesharePath(storagePath, filesharePath);
					break;
				case JobUpdateAdapterType.DestinationForUpload:
					itemsReporterAdapter = new AdaptDestinationToFilesharePath(storagePath, filesharePath);
					break;
				default:
					throw new NotSupportedException($"The {_jobUpdateAdapterType} transfer type is not supported");
			}

			return itemsReporterAdapter;
		}

		private static PathBase GetFilesharePath(TransferSingleItemRequest request)
		{
			return new DirectoryPath(GetParentPath(request.Source.Path));
		}

		private static string GetParentPath(string absolutePath)
		{
			// Only a backslash is searched for here. For example, "\\s\d\f.txt" gives "\\s\d".
			int lastIndex = absolutePath.LastIndexOf("\\", StringComparison.CurrentCulture);
			return absolutePath.Substring(0, lastIndex);
		}
	}
}
