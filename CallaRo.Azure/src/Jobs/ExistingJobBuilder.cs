/*
 * Registers a new transfer job that copies the settings of a job the transfer service already
 * knows. Each create call first fetches the existing job's details. It then passes that job's
 * destination path and user tags to the job registration, which registers the new job only when no
 * job with the new ID exists. A missing source job surfaces as TransferJobDoesNotExistException
 * rather than as the backend's not-found error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Pipelines.Common;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Interfaces.Builder;
using CallaRo.Interfaces.Exceptions;

namespace CallaRo.Azure.Jobs
{
    internal class ExistingJobBuilder : IExistingJobBasedBuilder
    {
        private readonly Guid _existingJobId;
        private readonly IJobRegistration _jobRegistration;
        private readonly ITransferServiceConnector _transferServiceConnector;

        internal ExistingJobBuilder(ITransferServiceConnector transferServiceConnector,
            IJobRegistration jobRegistration, Guid existingJobId)
        {
            _jobRegistration = jobRegistration;
            _existingJobId = existingJobId;
            _transferServiceConnector = transferServiceConnector;
        }

        public async Task CreateDownloadJobAsync(Guid newJobId)
        {
            var existingJobDetails = await GetExistingJobAsync().ConfigureAwait(false);

            var destinationPath = existingJobDetails.DestinationFullPath;
            var tags = GetTags(existingJobDetails);

            // A single-file download is recreated as a single-file download of the same file name
            // in the same directory; every other existing job becomes a directory download.
            if (JobTagsHelper.IsSingleFileDownload(existingJobDetails))
            {
                var fileName = JobTagsHelper.GetFileName(existingJobDetails);
                await _jobRegistration.RegisterDownloadFileJobIfNotExistAsync(newJobId, destinationPath, fileName, tags)
                    .ConfigureAwait(false);
            }
            else
            {
                await _jobRegistration
                    .RegisterDownloadDirectoryJobIfNotExistAsync(newJobId, destinationPath, tags).ConfigureAwait(false);
            }
        }

        public async Task CreateUploadJobAsync(Guid newJobId)
        {
            var existingJobDetails = await GetExistingJobAsync().ConfigureAwait(false);

            var tags = GetTags(existingJobDetails);
            var destinationPath = existingJobDetails.DestinationFullPath;

            await _jobRegistration.RegisterUploadJobIfNotExistAsync(newJobId, destinationPath, tags)
                .ConfigureAwait(false);
        }

        private async Task<GetJobDetailsResult> GetExistingJobAsync()
        {
            GetJobDetailsResult existingJobDetails;
            try
            {
                existingJobDetails = await _transferServiceConnector.GetJobDetailsAsync(_existingJobId).ConfigureAwait(false);
            }
            catch (BackendServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                throw new TransferJobDoesNotExistException(_existingJobId, ex);
            }
            return existingJobDetails;
        }

        private static Dictionary<string, string> GetTags(GetJobDetailsResult existingJobDetails)
        {
            // Null tags stay null instead of becoming an empty dictionary, so the registration
            // call receives null.
            if (existingJobDetails.Tags == null)
            {
                return null;
            }
            return RemoveDefaultTransferTags(existingJobDetails.Tags);
        }

        /// <summary>
        /// Drops the "download" and "filename" keys and keeps every other tag, e.g. { download,
        /// filename, owner=x } becomes { owner=x }; the keys stay unique because they come from a
        /// dictionary.
        /// </summary>
        private static Dictionary<string, string> RemoveDefaultTransferTags(IDictionary<string, string> tags)
        {
            return tags.Where(x => x.Key != "download" && x.Key != "filename")
                       .ToDictionary(x => x.Key, y => y.Value);
        }
    }
}
