using CallaRo.Core.Backend.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CallaRo.Azure.Interfaces
{
    /// <summary>
    /// Job registration calls are named to be safe to repeat for a job id that already exists.
    /// </summary>
    internal interface IJobRegistration
    {
        /// <summary>
        /// Registers a new upload job if not exist.
        /// </summary>
        /// <param name="jobId">The unique ID of the job being registered.</param>
        /// <param name="destinationPath">The destination path that file/directory will be transfered to.</param>
        /// <param name="tags">The tags</param>
        Task RegisterUploadJobIfNotExistAsync(Guid jobId, string destinationPath, Dictionary<string, string> tags = null);

        /// <summary>
        /// Registers a new download file job if not exist.
        /// </summary>
        /// <param name="jobId">The unique ID of the job being registered.</param>
        /// <param name="sourceDirectoryPath">The source directory path that file is contained in.</param>
        /// <param name="sourceFilename">The source filename.</param>
        /// <param name="tags">The tags</param>
        Task RegisterDownloadFileJobIfNotExistAsync(Guid jobId, string sourceDirectoryPath, string sourceFilename, Dictionary<string, string> tags = null);

        /// <summary>
        /// Registers a new download directory job if not exist.
        /// </summary>
        /// <param name="jobId">The unique ID of the job being registered.</param>
        /// <param name="sourceDirectoryPath">The source directory path that file is contained in.</param>
        /// <param name="tags">The tags</param>
        Task RegisterDownloadDirectoryJobIfNotExistAsync(Guid jobId, string sourceDirectoryPath, Dictionary<string, string> tags = null);

        /// <summary>
        /// Try to get job details. 
        /// </summary>
        /// <param name="jobId">The job Id.</param>
        Task<GetJobDetailsResult> TryGetJobDetailsAsync(Guid jobId);
    }
}
