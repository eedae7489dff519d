/*
 * Builds the path adapter for a single-item transfer's item reports, choosing by adapter type. A
 * static table first picks which request paths are the fileshare side and the local side. For file
 * downloads, these are the parent directories of the source and destination. Create then wires the
 * matching adapters, composing source and destination rewrites for file downloads and uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal sealed class JobUpdateForItemsReporterAdapterFactory : IJobUpdateForItemsReporterAdapterFactory
	{
		/// <summary>
		/// Each entry returns (fileshare, local). Uploads read local from Source and fileshare from
		/// Destination, and directory downloads do the reverse. A type missing here throws
		/// KeyNotFoundException in Create before the switch is reached.
		/// </summary>
		private static readonly IDictionary<JobUpdateAdapterType, Func<TransferSingleItemRequest, (PathBase filesharePath, PathBase localPath)>>
			_GET_FILESHARE_PATH_FUNCTIONS = new Dictionary<JobUpdateAdapterType, Func<TransferSingleItemRequest, (PathBase, PathBase)>>
			{
				{JobUpdateAdapterType.SourceAndDestinationForUpload, r => (r.Destination, r.Source)},
				{JobUpdateAdapterType.SourceAndDestinationForDownloadDirectory, r => (r.Source, r.Destination)},
				{JobUpdateAdapterType.SourceAndDestinationForDownloadFile, r => (GetFilesharePath(r), GetLocalPath(r))},
			};

		private readonly JobUpdateAdapterType _jobUpdateAdapterType;
		private readonly TransferSingleItemRequest _request;

		public JobUpdateForItemsReporterAdapterFactory(TransferSingleItemRequest request,
			JobUpdateAdapterType jobUpdateAdapterType)
		{
			_request = request;
			_jobUpdateAdapterType = jobUpdateAdapterType;
		}

		public IJobUpdateAdapter Create(PipelinePayload payload)
		{
			string storagePath = payload.DataLakeStoragePath.ToString();
			(PathBase filesharePath, PathBase localPath) = _GET_FILESHARE_PATH_FUNCTIONS[_jobUpdateAdapterType].Invoke(_request);
			IJobUpdateAdapter itemsReporterAdapter;
			switch (_jobUpdateAdapterType)
			{
				case JobUpdateAdapterType.SourceAndDestinationForDownloadFile:
					// The source is mapped to the fileshare parent and has a repeated folder
					// removed. After that, the destination is mapped to the local directory.
					itemsReporterAdapter = new ComposedJobUpdateAdapter(
						new ComposedJobUpdateAdapter(
							new AdaptSourceToFilesharePath(storagePath, filesharePath),
							new AdaptSourceFileshareFilePathWithDoubledDirectory()),
						new AdaptDestinationToLocalPath(storagePath, localPath));
					break;
				case JobUpdateAdapterType.SourceAndDestinationForDownloadDirectory:
					// Only the fileshare path is passed here; the storage path and local path are
					// not used in this case.
					itemsReporterAdapter = new AdaptDestinationFileshareToLocalPath(filesharePath);
					break;
				case JobUpdateAdapterType.SourceAndDestinationForUpload:
					itemsReporterAdapter = new ComposedJobUpdateAdapter(
						new AdaptSourceToLocalPath(storagePath, localPath),
						new AdaptDestinationToFilesharePath(storagePath, filesharePath));
					break;
				default:
					throw new NotSupportedException($"The {_jobUpdateAdapterType} transfer type is not supported");
			}

			return itemsReporterAdapter;
		}

		private static PathBase GetLocalPath(TransferSingleItemRequest request)
		{
			// GetDirectoryName gives null for a root path and empty for a bare file name; both
			// cases are rejected.
			string path = Path.GetDirectoryName(request.Destination.Path);
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException(nameof(request.Destination), @"Destination path was invalid or null");
			}

			return new DirectoryPath(path);
		}

		private static PathBase GetFilesharePath(TransferSingleItemRequest request)
		{
			return new DirectoryPath(GetParentPath(request.Source.Path));
		}

		private static string GetParentPath(string absolutePath)
		{
			// Looks for the platform separator first, then falls back to a backslash. If neither
			// is present, Substring receives -1 and throws ArgumentOutOfRangeException. For
			// example, "\\s\d\f.txt" gives "\\s\d".
			int lastIndex = absolutePath.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.CurrentCulture);
			if (lastIndex < 0)
			{
				lastIndex = absolutePath.LastIndexOf("\\", StringComparison.CurrentCulture);
			}

			return absolutePath.Substring(0, lastIndex);
		}
	}
}
