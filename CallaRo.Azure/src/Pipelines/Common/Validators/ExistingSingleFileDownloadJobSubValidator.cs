/*
 * Accepts an existing job as the same single-file download only when it is a download, is flagged
 * as single-file, and names exactly the expected file; any other job throws
 * RegisterTransferException.
 */
using System.Diagnostics.CodeAnalysis;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Core.Properties;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Core.Backend.Responses;

namespace CallaRo.Azure.Pipelines.Common.Validators
{
    internal class ExistingSingleFileDownloadJobSubValidator : IExistingJobSubValidator
    {
        private readonly string _fileName;

        public ExistingSingleFileDownloadJobSubValidator(string fileName)
        {
            _fileName = fileName;
        }

        public bool JobAlreadyExists(GetJobDetailsResult jobDetails)
        {
            // String.Equals is ordinal, so "A.txt" and "a.txt" do not match and lead to the
            // exception.
            if (JobTagsHelper.IsDownload(jobDetails) && JobTagsHelper.IsSingleFileDownload(jobDetails) &&
                JobTagsHelper.GetFileName(jobDetails).Equals(_fileName))
            {
                 return true;
            }

            throw new RegisterTransferException(string.Format(Resources.RegisterTransferException, jobDetails.TransferJobId));
        }
    }
}
