/*
 * Accepts an existing job as a directory-download match only when it is a download and not a
 * single-file download; any other job throws RegisterTransferException, so this check never
 * returns false.
 */
using System.Diagnostics.CodeAnalysis;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Core.Properties;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Core.Backend.Responses;

namespace CallaRo.Azure.Pipelines.Common.Validators
{
    internal class ExistingDownloadDirectoryJobSubValidator : IExistingJobSubValidator
    {
        public bool JobAlreadyExists(GetJobDetailsResult jobDetails)
        {
            if (!JobTagsHelper.IsDownload(jobDetails) || JobTagsHelper.IsSingleFileDownload(jobDetails))
            {
                throw new RegisterTransferException(string.Format(Resources.RegisterTransferException, jobDetails.TransferJobId));
            }

            return true;
        }
    }
}
