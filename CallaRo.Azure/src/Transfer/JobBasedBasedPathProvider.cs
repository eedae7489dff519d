/*
 * Resolves a transfer job's destination directory, or the full path of its single file, from job
 * details looked up through the job registration. Both lookups run through one wrapper that logs
 * any failure with the job id as correlation id and rethrows it.
 */
using System;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines.Common;
using CallaRo.Azure.Transfer.Interfaces;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Extensions;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Logging;
using CallaRo.Core.Properties;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.Paths;
using Serilog;

namespace CallaRo.Azure.Transfer
{
	internal class JobBasedBasedPathProvider : IJobBasedPathProvider
	{
		private readonly IJobRegistration _jobRegistration;
		private readonly ILogger _logger;

		public JobBasedBasedPathProvider(IJobRegistration jobRegistration, ILogger logger)
		{
			_jobRegistration = jobRegistration;
			_logger = logger;
		}

		public Task<DirectoryPath> GetDirectoryPathAsync(Guid transferJobId)
		{
			return GetPathWithErrorHandling(transferJobId, async () =>
			{
				GetJobDetailsResult job = await _jobRegistration.TryGetJobDetailsAsync(transferJobId);

				// A null result means the registration knows no job with this id, so the lookup
				// fails instead of producing a path.
				if (job == null)
				{
					throw new TransferJobDoesNotExistException(transferJobId);
				}

				return new DirectoryPath(job.DestinationFullPath);
			});
		}

		public Task<FilePath> GetFilePathAsync(Guid transferJobId)
		{
			return GetPathWithErrorHandling(transferJobId, async () =>
			{
				GetJobDetailsResult job = await _jobRegistration.TryGetJobDetailsAsync(transferJobId);

				if (job == null)
				{
					throw new TransferJobDoesNotExistException(transferJobId);
				}

				var fileName = JobTagsHelper.GetFileName(job);
				// An empty or whitespace file name from the job tags marks a job that is not a
				// single-file transfer, reported with the same exception type as a missing job.
				if (fileName.IsNullOrWhiteSpace())
				{
					throw new TransferJobDoesNotExistException(string.Format(Resources.NotSingleFileTransfer, transferJobId));
				}

				// For example, destination "D:\jobs\A" and file name "x.txt" give
				// "D:\jobs\A\x.txt".
				return new FilePath(job.DestinationFullPath + "\\" + fileName);
			});
		}

		private async Task<T> GetPathWithErrorHandling<T>(Guid transferJobId, Func<Task<T>> getPathFunc) where T : PathBase
		{
			try
			{
				return await getPathFunc.Invoke();
			}
			catch (Exception ex)
			{
				_logger
					.ForContext(LoggerProperty.CorrelationId, transferJobId)
					.Error(ex, "Unexpected error occured while getting destination or source path from job.");
				throw;
			}
		}
	}
}
