/*
 * Registers brand-new transfer jobs from plain paths by delegating to the job registration, which
 * skips registration when a job with the given ID already exists.
 */
using System;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces;
using CallaRo.Interfaces.Builder;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Jobs
{
    internal class JobBuilder : IJobBuilder
    {
        private readonly IJobRegistration _jobRegistration;

        internal JobBuilder(IJobRegistration jobRegistration)
        {
            _jobRegistration = jobRegistration;
        }

        public async Task CreateDownloadFileJobAsync(Guid jobId, FilePath sourcePath)
        {
            // Splits at the last backslash: "\\host\share\dir\a.txt" gives directory
            // "\\host\share\dir" and name "a.txt"; a path without a backslash gives -1 here, and
            // Substring then throws.
            var index = sourcePath.Path.LastIndexOf(@"\", StringComparison.Ordinal);
            var path = sourcePath.Path.Substring(0, index);
            var filename = sourcePath.Path.Substring(index + 1);
            await _jobRegistration.RegisterDownloadFileJobIfNotExistAsync(jobId, path, filename).ConfigureAwait(false);
        }

        public async Task CreateDownloadDirectoryJobAsync(Guid jobId, DirectoryPath sourcePath)
        {
            await _jobRegistration.RegisterDownloadDirectoryJobIfNotExistAsync(jobId, sourcePath.Path).ConfigureAwait(false);
        }

        public async Task CreateUploadDirectoryJobAsync(Guid jobId, DirectoryPath destinationPath)
        {
            await _jobRegistration.RegisterUploadJobIfNotExistAsync(jobId, destinationPath.Path).ConfigureAwait(false);
        }
    }
}
