/*
 * Registers upload, single-file download and directory download jobs with the transfer service
 * only when no job with the same ID exists yet. Each method builds a validator that pairs a
 * details lookup with a direction-specific check. The validator returns false on a 404 and true
 * when the existing job matches the requested path and kind, and it throws
 * RegisterTransferException when the job does not match. A repeated call with the same arguments
 * therefore does nothing, and a conflicting one fails.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators.Factories;
using CallaRo.Azure.Pipelines.Common.Validators.Factories;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Interfaces.Exceptions;

namespace CallaRo.Azure.Jobs
{
    internal class JobRegistration : IJobRegistration
    {
        private readonly ITransferServiceConnector _transferServiceConnector;
        public JobRegistration(ITransferServiceConnector transferServiceConnector)
        {
            _transferServiceConnector = transferServiceConnector;
        }

        /// <summary>
        /// Tags are forwarded as given and may be null.
        /// </summary>
        public async Task RegisterUploadJobIfNotExistAsync(Guid jobId, string destinationPath, Dictionary<string, string> tags = null)
        {
            var factory = new ExistingUploadJobValidatorFactory();
            var validator = factory.Create(_transferServiceConnector, destinationPath, jobId);
            bool alreadyExists = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);
            if (!alreadyExists)
            {
                await _transferServiceConnector.RegisterUploadJobAsync(jobId, destinationPath, tags)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The single-file validator compares the file name case-sensitively against the existing
        /// job's file name.
        /// </summary>
        public async Task RegisterDownloadFileJobIfNotExistAsync(Guid jobId, string sourceDirectoryPath, string sourceFilename,
            Dictionary<string, string> tags = null)
        {
            IExistingFileTransferJobValidatorFactory factory = new ExistingFileDownloadJobValidatorFactory();
            var validator = factory.Create(_transferServiceConnector, sourceDirectoryPath, jobId, sourceFilename);
            var alreadyExists = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);
            if (!alreadyExists)
            {
                await _transferServiceConnector.RegisterDownloadFileJobAsync(jobId, sourceDirectoryPath, sourceFilename, tags)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// An existing job with this ID counts only if it is a download of a whole directory.
        /// </summary>
        public async Task RegisterDownloadDirectoryJobIfNotExistAsync(Guid newJobId, string sourceDirectoryPath, Dictionary<string, string> tags = null)
        {
            var factory = new ExistingDirectoryDownloadJobValidatorFactory();
            var validator = factory.Create(_transferServiceConnector, sourceDirectoryPath, newJobId);
            var jobAlreadyExists = await validator.JobAlreadyExistsAsync().ConfigureAwait(false);
            if (!jobAlreadyExists)
            {
                await _transferServiceConnector.RegisterDownloadDirectoryJobAsync(newJobId, sourceDirectoryPath, tags)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns null when the job does not exist; any other backend error, including other HTTP
        /// statuses, propagates to the caller.
        /// </summary>
        public async Task<GetJobDetailsResult> TryGetJobDetailsAsync(Guid jobId)
        {
            try
            {
                return await _transferServiceConnector.GetJobDetailsAsync(jobId).ConfigureAwait(false);
            }
            catch (BackendServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }
}
