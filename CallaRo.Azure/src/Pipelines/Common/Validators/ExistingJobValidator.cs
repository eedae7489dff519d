/*
 * Decides whether a transfer job with a given ID already exists and matches what is about to be
 * registered. It fetches the job's details, and a 404 means there is no job, so it returns false.
 * A job that is found must have exactly the expected fileshare path and must then pass the
 * injected sub-validator, which either returns true or throws.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Core.Properties;
using CallaRo.Azure.Interfaces.Pipelines.Common.Validators;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Pipelines.Common.Validators
{
    internal class ExistingJobValidator : IExistingJobValidator
    {
        private readonly ITransferServiceConnector _transferService;
        private readonly string _fileshareDirectory;
        private readonly Guid _transferId;
        private readonly IExistingJobSubValidator _subValidator;

        public ExistingJobValidator(ITransferServiceConnector transferService, string fileshareDirectory, Guid transferId, IExistingJobSubValidator subValidator)
        {
            _transferService = transferService;
            _fileshareDirectory = fileshareDirectory;
            _transferId = transferId;
            _subValidator = subValidator;
        }

        public async Task<bool> JobAlreadyExistsAsync()
        {
            GetJobDetailsResult transferJobResult;
            try
            {
                transferJobResult = await _transferService.GetJobDetailsAsync(_transferId).ConfigureAwait(false);
            }
            catch (BackendServiceException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, so "\\host\Share" and "\\host\share"
            // count as a conflict.
            if (_fileshareDirectory != transferJobResult.DestinationFullPath)
            {
                throw new RegisterTransferException(string.Format(Resources.RegisterTransferException, _transferId));
            }

            return _subValidator.JobAlreadyExists(transferJobResult);
        }
    }
}
