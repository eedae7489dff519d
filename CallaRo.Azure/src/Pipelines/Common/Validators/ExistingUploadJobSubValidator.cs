/*
 * Treats any existing job that is not a download as a matching upload and returns true; a download
 * job with the same ID throws RegisterTransferException, so false is never returned.
 */
using System.Diagnostics.CodeAnalysis;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Core.Properties;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Core.Backend.Responses;

namespace CallaRo.Azure.Pipelines.Common.Validators
{
    internal class ExistingUploadJobSubValidator : IExistingJobSubValidator
    {
        public bool JobAlreadyExists(GetJobDetailsResult jobDetails)
        {
            if (JobTagsHelper.IsDownload(jobDetails))
            {
                throw new RegisterTransferException(string.Format(Resources.RegisterTransferException, jobDetails.TransferJobId));
            }
            return true;
        }
    }
}
